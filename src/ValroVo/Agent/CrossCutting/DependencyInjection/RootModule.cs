using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ValroVo.Agent.CrossCutting.DependencyInjection
{
    /// <summary>
    /// Módulo raiz de ioc
    /// </summary>
    public static class RootModule
    {
        /// <summary>
        /// Adiciona os módulos do ioc em <see cref="services"/>
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static IServiceCollection AddRootModule(this IServiceCollection services, IConfiguration configuration)
        {
            // Every module only registers services, so this order does not affect resolution.
            // Database migration and the feed log need the separate Start methods to be called
            // after the provider is built.
            services.AddDomainModule();
            services.AddApplicationModule();
            services.AddEntityFrameworkModule();
            // This supplies the AbstractDbContext that the repositories from
            // AddEntityFrameworkModule depend on.
            services.AddSqliteModule();
            services.AddHttpServicesModule(configuration);
            return services;
        }
    }
}
