/*
 * Lets EF Core design-time tools build the context outside DI, using spooler.db in the working
 * directory instead of the DbPathResolver path.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Spooler.Persistence
{
    public class SpoolerContextDesignTimeFactory : IDesignTimeDbContextFactory<SpoolerContext>
    {
        public SpoolerContext CreateDbContext(string[] args)
        {
            var options = new DbContextOptionsBuilder<SpoolerContext>();

            options.UseSqlite("Data Source=spooler.db");

            return new SpoolerContext(options.Options);
        }
    }
}
