using System.Collections.Generic;
using System.ServiceModel;
using DRAROTEC.BancaDati.Update;

namespace DRAROTEC.BancaDati.Vehicles.Client
{
    /// <summary>
    /// WCF client of the update web service, at the endpoint App.config gives for
    /// IVehiclesDbUpdateWebService.
    /// </summary>
    public class VehiclesDbUpdateWebServiceClient : ClientBase<IVehiclesDbUpdateWebService>, IVehiclesDbUpdateWebService
    {
        public List<VehiclesDbUpdate> GetUpdates(int UpdateNumber, int SentinelSerialNumber)
        {
            return Channel.GetUpdates(UpdateNumber, SentinelSerialNumber);
        }

        public int LastPublicVersion()
        {
            return Channel.LastPublicVersion();
        }

        public int? FirstEncryptedVersion()
        {
            return Channel.FirstEncryptedVersion();
        }
    }
}
