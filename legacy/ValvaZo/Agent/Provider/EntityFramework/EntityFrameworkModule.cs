/*
 * A module that registers the three EF-backed repositories and brings the database schema up to
 * date when it starts. ConfigureServices binds each repository interface to its implementation as
 * transient, and each repository needs an AbstractDbContext from the container. StartAsync runs
 * against the built provider, resolves the context and a logger in a scope, lists pending
 * migrations and applies them.
 */
using Nandel.Modules;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using ValvaZo.Agent.Provider.EntityFramework.Repositories;
using ValvaZo.Agent.Provider.EntityFramework.Configurations;
using Microsoft.EntityFrameworkCore;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Provider.EntityFramework
{
    public class EntityFrameworkModule : IModule, IHasStart
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<IDeploymentRepository, DeploymentRepository>();
            services.AddTransient<IAppSettingsRepository, AppSettingsRepository>();
            services.AddTransient<IAppUpdateHistoryRepository, AppUpdateHistoryRepository>();
        }

        public async Task StartAsync(IServiceProvider services, CancellationToken cancellationToken)
        {
            // The context is resolved from a scope rather than the root provider. Disposing the
            // scope at the end of the method releases what it resolved.
            using var serviceScope = services.CreateScope();
            
            var dbContext = serviceScope.ServiceProvider.GetRequiredService<AbstractDbContext>();
            var logger = serviceScope.ServiceProvider.GetRequiredService<ILogger<EntityFrameworkModule>>();

            // Materialized once, so the length check and the log message use the same list.
            var migrations = (await dbContext.Database.GetPendingMigrationsAsync(cancellationToken)).ToArray();
            if (migrations.Length > 0)
            {
                logger.LogInformation($"Migrations pendentes: {string.Join(", ", migrations)}");
                await dbContext.Database.MigrateAsync(cancellationToken);
            }
            
            // Logged whether or not any migration ran.
            logger.LogInformation("Banco de dados atualizado");
        }
    }
}
