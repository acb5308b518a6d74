/*
 * Registers the persistence services: the path resolver, the SQLite-backed SpoolerContext and the
 * recent-device repository.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Spooler.Persistence
{
    public static class PersistenceInstaller
    {
        public static void InstallPersistence(this IServiceCollection services)
        {
            services.AddSingleton<IDbPathResolver, DbPathResolver>();

            // The options callback resolves and creates the database path when the context options
            // are built, so the directory exists before SQLite opens the file.
            services.AddDbContext<SpoolerContext>((sp, builder) =>
            {
                var dbPathResolver = sp.GetRequiredService<IDbPathResolver>();
                var path = dbPathResolver.CreatePath();

                var sb = new SqliteConnectionStringBuilder { DataSource = path };

                builder.UseSqlite(sb.ConnectionString);
            });

            services.AddScoped<IPerUserRecentDeviceRepository, PerUserRecentDeviceRepository>();
        }
    }
}
