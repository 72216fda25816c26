using System;
using System.Runtime.Serialization;

namespace DRAROTEC.BancaDati.Update
{
    /// <summary>
    /// A published update as the update web service describes it.
    /// </summary>
    [DataContract]
    public class VehiclesDbUpdate
    {
        /// <summary>
        /// The kinds of update; the value is stored in aggiornamenti.agg_tipo, where a parts
        /// update is 5.
        /// </summary>
        public enum UpdateTypes
        {
            PartsUpdate = 5,
            FullPartsUpdate = 6
        }

        [DataMember]
        public int Number { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>Size in bytes of the incremental archive (N.iup.7z).</summary>
        [DataMember]
        public int Size { get; set; }

        [DataMember]
        public DateTime? Date { get; set; }

        [DataMember]
        public int Type { get; set; }

        /// <summary>Size in bytes of the full archive (N.fup.7z).</summary>
        [DataMember]
        public int SizeFull { get; set; }
    }
}
