/*
 * Wires the update-manager HTTP client into dependency injection and logs its feed address at
 * startup. ConfigureServices registers a Refit client that uses Newtonsoft JSON and the URL from
 * GetApiBaseUrl, plus a singleton domain adapter that wraps it. StartAsync recomputes the same URL
 * for logging.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nandel.Modules;
using Refit;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Provider.UpdateManager.ClientApi.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValroVo.Agent.Provider.UpdateManager.ClientApi;

public class UpdateManagerModule : IModule, IModule<IServiceCollection>, IHasStart
{
    private readonly IConfiguration _config;

    public UpdateManagerModule(IConfiguration config)
    {
        _config = config;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        var refitSettings = new Refit.RefitSettings(new Refit.NewtonsoftJsonContentSerializer());
        var uriUpdateManagerApi = GetApiBaseUrl(_config);

        services
            .AddRefitClient<Interfaces.IUpdateManagerApi>(refitSettings)
            .ConfigureHttpClient(c => c.BaseAddress = uriUpdateManagerApi);

        // The unqualified interface is the domain one, and its implementation receives the Refit
        // client through its constructor.
        services.AddSingleton<IUpdateManagerApi, OnlineUpdateManagerApi>();
    }

    public Task StartAsync(IServiceProvider services, CancellationToken cancellationToken)
    {
        var logger = services.GetRequiredService<ILogger<UpdateManagerModule>>();
        var updateManagerApi = GetApiBaseUrl(_config);

        logger.LogInformation("Feed de atualizações: {UpdateManagerFeedAddress}", updateManagerApi);
        return Task.CompletedTask;
    }

    protected static Uri GetApiBaseUrl(IConfiguration config)
    {
        // An unset key falls back to the default URL, while a value that is not an absolute URI
        // makes the Uri constructor throw.
        return new Uri(config["VALROVO_ENVIRONMENT"] ?? "https://valrovo.example");
    }
}
