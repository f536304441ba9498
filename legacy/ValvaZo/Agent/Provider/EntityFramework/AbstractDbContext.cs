/*
 * Base Entity Framework context that builds its model from entity configuration classes found by
 * assembly scanning.
 */
using Microsoft.EntityFrameworkCore;

namespace ValvaZo.Agent.Provider.EntityFramework;

public abstract class AbstractDbContext(DbContextOptions options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        
        // Every IEntityTypeConfiguration in the assembly that defines AbstractDbContext is
        // applied.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(AbstractDbContext).Assembly);
    }
}
