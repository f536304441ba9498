/*
 * Backs the agent's EF data layer with a SQLite file. Its location comes from
 * AgentInstance.GetPath for the "db" folder.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Provider.EntityFramework;
using ValroVo.Agent.Provider.EntityFramework.Sqlite;
using ValvaZo.Agent.Domain.Core;

namespace ValroVo.Agent.CrossCutting.DependencyInjection
{
    public static class SqliteModule
    {
        /// <summary>
        /// Adiciona o módulo de Sqlite em <see cref="services" />
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns></returns>
        public static IServiceCollection AddSqliteModule(this IServiceCollection services)
        {
            // The registration is keyed by AbstractDbContext, which is the type
            // StartEntityFrameworkModuleAsync resolves; the options lambda runs whenever a context
            // is created.
            services.AddDbContext<AbstractDbContext, SqliteDbContext>(options =>
            {
                var path = AgentInstance.GetPath("db", "ValvaZo.Agent.sqlite");
                options.UseSqlite($"Data Source={path}");
            });

            return services;
        }
    }
}
