using System;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Polly;
using Refit;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Provider.HttpServices.Services;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ValroVo.Agent.CrossCutting.DependencyInjection
{
    /// <summary>
    /// Módulo de Http Services
    /// </summary>
    public static partial class HttpServicesModule
    {
        /// <summary>
        /// Adiciona o módulo de <see cref="HttpServices"/> em <see cref="services"/>
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static IServiceCollection AddHttpServicesModule(this IServiceCollection services, IConfiguration configuration)
        {
            var jsonSerializerRefit = new SystemTextJsonContentSerializer();
            var refitSettings = new RefitSettings(jsonSerializerRefit);

            // The same resolution is repeated in StartHttpServicesModule, so the logged feed
            // address matches the Refit client's base address.
            var uriUpdateManagerApi = GetApiBaseUrl(configuration);

            services.AddRefitClient<ValroVo.Agent.Provider.HttpServices.Interfaces.IUpdateManagerApi>(refitSettings)
                .ConfigureHttpClient(c => c.BaseAddress = uriUpdateManagerApi);

            // The domain IUpdateManagerApi is a different type from the Refit interface registered
            // above, despite sharing its name.
            services.AddSingleton<IUpdateManagerApi , OnlineUpdateManagerApi>();

            // The typed clients chained here share this builder's configuration, which creates a
            // fresh HttpClientHandler for each of them.
            services.AddHttpClient<ISecurityProviderDiscoveryApi, SecurityProviderDiscoveryApi>()
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler())
                .AddTypedClient<ILicenseServerSettingsApi, LicenseServerSettingsApi>()
                .AddTypedClient<IIntegrationSetupApi, IntegrationSetupApi>();
            
            // Only this client has a retry policy; the discovery, license and integration clients
            // get no retries.
            services.AddHttpClient<IValroVoApiService, ValroVoApiService>()
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler())
                .AddPolicyHandler(ValroVoApiService.GetRetryPolicy);

            return services;
        }

        /// <summary>
        /// Inicializa o módulo de <see cref="HttpServices"/>
        /// </summary>
        /// <param name="services">The services.</param>
        /// <param name="configuration"></param>
        public static void StartHttpServicesModule(IServiceProvider services, IConfiguration configuration)
        {
            var logger = services.GetRequiredService<ILogger<IHttpServicesModule>>();

            var uriUpdateManagerApi = GetApiBaseUrl(configuration);
            logger.LogInformation("Feed de atualizações: {UpdateManagerFeedAddress}", uriUpdateManagerApi);
        }
        
        /// <summary>
        /// Opção de variavel de ambiente para substituir a URL do feed de atualizações
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        internal static Uri GetApiBaseUrl(IConfiguration config)
        {
            // The VALROVO_ENVIRONMENT setting overrides the default address. A value that is
            // not an absolute URI makes the Uri constructor throw during registration.
            return new Uri( config["VALROVO_ENVIRONMENT"] ?? "https://valrovo.example");
        }
    }
}
