/*
 * EF Core context holding the device and recent-device tables. Migrate applies pending migrations
 * to the database.
 */
using Microsoft.EntityFrameworkCore;

namespace Spooler.Persistence
{
    public class SpoolerContext : DbContext
    {
        public SpoolerContext(DbContextOptions<SpoolerContext> options) : base(options)
        {
        }

        public DbSet<PersistedDevice> Devices { get; set; }

        public DbSet<PersistedRecentDevice> RecentDevices { get; set; }

        public void Migrate()
        {
            Database.Migrate();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The composite key allows at most one row per user and device, and FindAsync calls
            // must pass Username first, then DeviceId.
            modelBuilder.Entity<PersistedRecentDevice>().HasKey(recentDevice => new { recentDevice.Username, recentDevice.DeviceId });

            modelBuilder.Entity<PersistedRecentDevice>()
                .Navigation(recentDevice => recentDevice.Device)
                .AutoInclude();
        }
    }
}
