using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace EvdeVia.Models
{
    /// <summary>
    /// The detection-log SQLite file that the agent writes for a log request or a manual scan, and
    /// sends the path of. One table per detection type, named after its set.
    /// </summary>
    public class DetectionLogDbContext(string logDbPath) : DbContext
    {
        public DbSet<AntiMalwareLog> AntiMalwareLogSet { get; set; }
        public DbSet<WebReputationLog> WebReputationLogSet { get; set; }
        public DbSet<FirewallLog> FirewallLogSet { get; set; }
        public DbSet<DeviceControlLog> DeviceControlLogSet { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The file belongs to the agent: the console only reads it, and a missing file is an
            // error rather than a new empty database.
            optionsBuilder.UseSqlite(new SqliteConnectionStringBuilder
            {
                DataSource = logDbPath,
                Mode = SqliteOpenMode.ReadOnly,
            }.ToString());
        }
    }
}
