/*
 * Registers the three repositories in the container and, at startup, brings the database schema up
 * to date by applying any pending Entity Framework migrations.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nandel.Modules;
using ValvaZo.Agent.Provider.EntityFramework;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Provider.EntityFramework.Repositories;

namespace ValroVo.Agent.Provider.EntityFramework;

[ExcludeFromCodeCoverage]
public class EntityFrameworkModule : IModule, IHasStart
{
    
    public void ConfigureServices(IServiceCollection services)
    {
        // Transient registration gives each resolving consumer a new repository instance; what
        // they share is whichever AbstractDbContext the container supplies.
        services.AddTransient<IDeploymentRepository, DeploymentRepository>();
        services.AddTransient<IAppSettingsRepository, AppSettingsRepository>();
        services.AddTransient<IAppUpdateHistoryRepository, AppUpdateHistoryRepository>();
    }

    public async Task StartAsync(IServiceProvider services, CancellationToken cancellationToken)
    {
        // A dedicated scope is created so the context and logger resolved here are disposed in the
        // finally block, even when a migration throws.
        var serviceScope = services.CreateScope();
        try
        {
            var dbContext = serviceScope.ServiceProvider.GetRequiredService<AbstractDbContext>();
            var logger = serviceScope.ServiceProvider.GetRequiredService<ILogger<EntityFrameworkModule>>();

            // The pending list is read first so the names can be logged; MigrateAsync is called
            // only when it is non-empty, while the final message is logged either way.
            var pendingMigrations = (await dbContext.Database.GetPendingMigrationsAsync(cancellationToken)).ToArray();
            if (pendingMigrations.Length > 0)
            {
                logger.LogInformation("Migrations pendentes: {@PendingMigrations}", string.Join(", ", pendingMigrations));
                await dbContext.Database.MigrateAsync(cancellationToken);
            }

            logger.LogInformation("Banco de dados atualizado");
        }
        finally
        {
            serviceScope.Dispose();
        }
    }
}
