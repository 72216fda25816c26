/*
 * Plain entity class whose instances are the rows of the Aggiornamenti set in BancaDatiEntities;
 * Cod is its only non-nullable property.
 */
using System;

namespace VehiclesClientDbModel
{
    public partial class Aggiornamento
    {
        public int Cod { get; set; }
        public string Nome { get; set; }
        public string Descrizione { get; set; }
        public Nullable<int> Size { get; set; }
        public Nullable<System.DateTime> Data { get; set; }
        public Nullable<byte> Tipo { get; set; }
        public Nullable<int> SizeFull { get; set; }
    }
}
