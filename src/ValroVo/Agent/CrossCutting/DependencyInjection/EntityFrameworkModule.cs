/*
 * Registers the EF repositories and, at startup, brings the database up to date.
 * StartEntityFrameworkModuleAsync applies any pending migrations first. It then walks the
 * connection-string settings, encrypts any value that is not already encrypted, and saves all
 * changes in one call. It depends on an AbstractDbContext being registered, as SqliteModule does.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Helpers;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Provider.EntityFramework;
using ValroVo.Agent.Provider.EntityFramework.Repositories;

namespace ValroVo.Agent.CrossCutting.DependencyInjection
{
    public static partial class EntityFrameworkModule
    {
        /// <summary>
        /// Adiciona o módulo de EntityFramework em <see cref="services"/>
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns></returns>
        public static IServiceCollection AddEntityFrameworkModule(this IServiceCollection services)
        {
            // Transient repositories; each resolution gets a new instance tied to the DbContext of
            // the current scope.
            services.AddTransient<IAppUpdateHistoryRepository, AppUpdateHistoryRepository>();
            services.AddTransient<IAppSettingsRepository, AppSettingsRepository>();
            services.AddTransient<IDeploymentRepository, DeploymentRepository>();

            return services;
        }

        /// <summary>
        /// Inicializa o módulo de EntityFramework
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="cancellationToken">Propaga notificações de que operações devem ser canceladas</param>
        /// <returns></returns>
        public static async Task StartEntityFrameworkModuleAsync(IServiceProvider services, CancellationToken cancellationToken)
        {
            // AddDbContext registers the context as scoped, so it is resolved from a scope, and
            // that scope disposes it when this method ends.
            using var serviceScope = services.CreateScope();
            var dbContext = serviceScope.ServiceProvider.GetRequiredService<AbstractDbContext>();
            var logger = serviceScope.ServiceProvider.GetRequiredService<ILogger<IEntityFrameworkModule>>();

            // ToArray lets the same list be both counted and joined into the log message.
            var pendingMigrations = (await dbContext.Database.GetPendingMigrationsAsync(cancellationToken)).ToArray();
            if (pendingMigrations.Length > 0)
            {
                logger.LogInformation("Migrations pendentes: {@PendingMigrations}", string.Join(", ", pendingMigrations));
                // Migrating before the settings query below means that query runs against the
                // current schema.
                await dbContext.Database.MigrateAsync(cancellationToken);
            }

            //Criptografa as senhas novamente pq senha antiga ficam no padrão ASP e por conta dos IVs precisam estar no padrão DataProtector
            foreach (var appSetting in dbContext.Set<AppSettings>().Where(a => ConnectionStrings.Contains(a.Name)))
            {
                // Values that IsEncrypted already recognises are left alone, so running this on
                // every start does not encrypt them a second time. For example, a plain-text
                // "ConnectionStrings__Sqlite" value is encrypted once and skipped on later starts.
                if (!StringCryptographyHelper.IsEncrypted(appSetting.Value.ToString()!))
                {
                    appSetting.Value = StringCryptographyHelper.Encrypt(appSetting.Value.ToString()!);
                }
            }

            // Called even when nothing changed; EF sends no commands when no tracked entity was
            // modified.
            await dbContext.SaveChangesAsync(cancellationToken);

            logger.LogInformation("Banco de dados atualizado");
        }

        /// <summary>
        /// Names must match exactly; any setting not named here is left untouched by the loop
        /// above.
        /// </summary>
        private static readonly string[] ConnectionStrings = ["ConnectionStrings__SqlServer", "ConnectionStrings__PostgreSQL", "ConnectionStrings__Oracle", "ConnectionStrings__Sqlite"];
    }
}
