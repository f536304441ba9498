/*
 * Registers an Entity Framework Core context that is requested as AbstractDbContext and built as
 * SqliteDbContext, stored in a SQLite file found through AgentInstance.GetPath.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Nandel.Modules;
using ValvaZo.Agent.Domain.Core;

namespace ValvaZo.Agent.Provider.EntityFramework.Sqlite
{
    [DependsOn(typeof(EntityFrameworkModule))]
    public class SqliteModule : IModule
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddDbContext<AbstractDbContext, SqliteDbContext>(options =>
            {
                // This runs inside the options callback, so the path is resolved when context
                // options are built, not at registration.
                var dataPath = AgentInstance.GetPath("db", "ValvaZo.Agent.sqlite");
                options.UseSqlite($"Data Source={dataPath}");
            });
        }
    }
}
