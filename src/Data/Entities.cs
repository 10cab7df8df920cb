using Microsoft.EntityFrameworkCore;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// The program's database on SQLite. The entity model is its schema: whoever starts the
    /// program creates it with Database.EnsureCreated.
    /// </summary>
    public class Entities : DbContext
    {
        private string _connectionString;

        public Entities(string aConnectionString)
        {
            _connectionString = aConnectionString;
        }

        public DbSet<Project> Projects { get; set; }

        public DbSet<ReportCollection> ReportCollections { get; set; }

        public DbSet<Report> Reports { get; set; }

        public DbSet<ReportItem> ReportItems { get; set; }

        public DbSet<AttributeValue> AttributeValues { get; set; }

        public DbSet<WorkLog> WorkLogs { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder aOptionsBuilder)
        {
            aOptionsBuilder.UseSqlite(_connectionString);
        }
    }
}
