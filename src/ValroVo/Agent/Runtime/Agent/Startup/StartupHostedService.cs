/*
 * Runs the agent's one-time startup work before the other hosted services start. It creates a
 * service scope, starts the HTTP services and agent modules, then awaits the Entity Framework
 * module.
 */
using ValroVo.Agent.CrossCutting.DependencyInjection;

namespace ValroVo.Agent.Runtime.Agent.Startup;

public class StartupHostedService : BackgroundService
{
	private readonly IServiceScopeFactory _scopeFactory;
	private readonly IConfiguration _configuration;

	public StartupHostedService(IServiceScopeFactory scopeFactory, IConfiguration configuration)
	{
		_scopeFactory = scopeFactory;
		_configuration = configuration;
	}

	/// <summary>
	/// Awaits the steps before the next hosted service starts, so UpdateSearcher and HostExecutor
	/// find the database migrated.
	/// </summary>
	public override Task StartAsync(CancellationToken cancellationToken) => ExecuteAsync(cancellationToken);

	protected async override Task ExecuteAsync(CancellationToken stoppingToken)
	{
		// The scope and its scoped services are disposed when startup finishes. Nothing resolved
		// here outlives this method.
		using var scope = _scopeFactory.CreateScope();

		HttpServicesModule.StartHttpServicesModule(scope.ServiceProvider, _configuration);
		AgentModule.StartAgentModule(scope.ServiceProvider);

		// Awaited last, so the HTTP and agent startup logging run even before the database step
		// completes.
		await EntityFrameworkModule.StartEntityFrameworkModuleAsync(scope.ServiceProvider, stoppingToken);
	}
}
