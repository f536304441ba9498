/*
 * Registers the domain services: update and deployment managers, certificate loading, host URI
 * resolution, a TCP client wrapper, one connection tester per database provider and a settings
 * anonymizer. Most are transient, so each resolution builds a new instance.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Services;

namespace ValroVo.Agent.CrossCutting.DependencyInjection
{
    public static class DomainModule
    {
        /// <summary>
        /// Adiciona o módulo de Domain em <see cref="services"/>
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns></returns>
        public static IServiceCollection AddDomainModule(this IServiceCollection services)
        {
            services.AddTransient<IUpdateManager, UpdateManager>();
            services.AddTransient<IDeploymentManager, DeploymentManager>();
            services.AddTransient<ICertificateLoader, CertificateLoader>();
            // Scoped: one resolver per scope, shared by everything resolved within that scope.
            services.AddScoped<IHostAppBaseUriResolver, HostAppBaseUriResolver>();
            services.AddTransient<ITcpClientWrapper, TcpClientWrapper>();
            // All four testers share one interface, so resolving
            // IEnumerable<IDatabaseProviderConnectionTester> yields them in this order. Resolving
            // a single instance yields the last one registered, OracleConnectionTester.
            services.AddTransient<IDatabaseProviderConnectionTester, SqlServerConnectionTester>();
            services.AddTransient<IDatabaseProviderConnectionTester, SqliteConnectionTester>();
            services.AddTransient<IDatabaseProviderConnectionTester, PostgreSqlConnectionTester>();
            services.AddTransient<IDatabaseProviderConnectionTester, OracleConnectionTester>();

            // Singleton, so one instance serves every scope for the application's lifetime.
            services.AddSingleton<IAppSettingsAnonymizer, AppSettingsAnonymizer>();
            return services;
        }
    }
}
