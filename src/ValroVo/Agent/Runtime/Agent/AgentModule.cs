/*
 * Registers the agent's services on startup and logs the installation details once it is running.
 * AddAgentModule chains the root module, an HTTP context accessor, Swagger, a user-friendly
 * exception handler and three hosted services. StartAgentModule is called with a scoped provider
 * from the startup hosted service.
 */
using ValroVo.Agent.CrossCutting.DependencyInjection;
using Microsoft.AspNetCore.Diagnostics;
using ValroVo.Agent.Runtime.Agent.Common.Services;
using ValroVo.Agent.Runtime.Agent.Dependencies;
using ValroVo.Agent.Runtime.Agent.Common.ExceptionHandlers;
using AgentInstance = ValvaZo.Agent.Domain.Core.AgentInstance;
using ValroVo.Agent.Domain.Core.Host.Services;
using ValroVo.Agent.Runtime.Agent.Host.Services;

namespace ValroVo.Agent.Runtime.Agent;

public static partial class AgentModule
{
    public static void AddAgentModule(this IServiceCollection services,
                                IConfiguration configuration)
    {
        // Hosted services start in the order they are registered, so the startup service runs
        // before UpdateSearcher and HostExecutor.
        services
            .AddRootModule(configuration: configuration)
            .AddHttpContextAccessor()
            .AddSwaggerDependencies()
            .AddExceptionHandler<UserFriendlyExceptionHandler>()
            .AddHostedService<Startup.StartupHostedService>()
            .AddHostedService<UpdateSearcher>()
            .AddHostExecutor();
    }

    private static IServiceCollection AddHostExecutor(this IServiceCollection services)
    {
        services.AddSingleton<HostExecutor>();
        // IHostManager and the hosted-service registration both resolve the single HostExecutor
        // instance, so callers of IHostManager reach the executor that is actually running.
        services.AddSingleton<IHostManager>(sp => sp.GetRequiredService<HostExecutor>());
        services.AddHostedService(sp => sp.GetRequiredService<HostExecutor>());

        return services;
    }

    public static void StartAgentModule(IServiceProvider services)
    {
        var logger = services.GetRequiredService<ILogger<IAgentModule>>();
        var cfg = services.GetRequiredService<IConfiguration>();
        logger.LogInformation("Id instalação: {InstalationId}", AgentInstance.InstallationId);
        logger.LogInformation("Plataforma: {Platform}", AgentInstance.Platform);
        logger.LogInformation("Versão: {AgentVersion}", AgentInstance.Version);
        logger.LogInformation("Diretório de trabalho: {WorkDirectory}", AgentInstance.WorkDirectory);
        logger.LogInformation("Urls: {Urls}", cfg.GetValue<string>("urls"));
    }
}
