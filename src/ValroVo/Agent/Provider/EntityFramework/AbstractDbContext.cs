/*
 * Serves as the base EF Core context for the agent's providers and builds its model from every
 * IEntityTypeConfiguration class found in this assembly.
 */
using Microsoft.EntityFrameworkCore;

namespace ValroVo.Agent.Provider.EntityFramework
{
    public abstract class AbstractDbContext : DbContext
    {
        protected AbstractDbContext(DbContextOptions options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfigurationsFromAssembly(typeof(AbstractDbContext).Assembly);
        }
    }
}
