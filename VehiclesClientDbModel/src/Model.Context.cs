/*
 * Entity Framework context that reads and writes Aggiornamento rows, connecting through the
 * configured BancaDatiEntities entry or a supplied connection string.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace VehiclesClientDbModel
{
    public partial class BancaDatiEntities : DbContext
    {
        public BancaDatiEntities()
            : base("name=BancaDatiEntities")
        {
        }

        public BancaDatiEntities(string connectionString)
            : base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here blocks building the model from the classes, so the model must come
            // from the mapping metadata the connection string names.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Aggiornamento> Aggiornamenti { get; set; }
    }
}
