using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.Common;

public class UpdateManager : IUpdateManager
{
	/// <summary>
	/// Sent as the current version when nothing is deployed yet, so the remote service treats the
	/// application as never installed.
	/// </summary>
	private const string DefaultVersion = "0.0.0+0";
	
	/// <summary>
	/// Includes the deployment just created, so two older deployments survive each update.
	/// </summary>
	private const int NumberOfVersionsToKeep = 3;
	
	private readonly IDeploymentRepository _deploymentRepository;
	private readonly IDeploymentManager _deploymentManager;
	private readonly IAppUpdateHistoryRepository _updateHistoryRepository;
	private readonly IUpdateManagerApi _updateManagerApi;
	
	public UpdateManager(
		IDeploymentRepository deploymentRepository,
		IDeploymentManager deploymentManager,
		IAppUpdateHistoryRepository updateHistoryRepository,
		IUpdateManagerApi updateManagerApi)
	{
		_deploymentRepository = deploymentRepository;
		_deploymentManager = deploymentManager;
		_updateHistoryRepository = updateHistoryRepository;
		_updateManagerApi = updateManagerApi;
	}

	public async Task<AppDeployment?> FindAndDeployAsync(ApplicationName applicationName, CancellationToken cancellationToken)
	{
		var latestDeployment = await _deploymentRepository
			.GetLatestByApplicationAsync(applicationName, cancellationToken);
		
		// A null result means the service has no newer patch for the given version.
		var patch = await _updateManagerApi.GetPatchAsync(applicationName, latestDeployment?.Version ?? DefaultVersion);
		
		// If there's a new patch available, deploy it
		if (patch is not null)
		{
			// Create and deploy new application version
			var deployment = await CreatePatchDeployment(applicationName, patch, cancellationToken);
			
			// Remove old versions of the application, including deployments and files (except for the new one)
			await UndeployOldDeploymentsAsync(applicationName, cancellationToken);
			
			// Insert an entry on the update history
			var update = new AppUpdateHistory(applicationName, patch.Version, deployment.Id);
			await _updateHistoryRepository.AddAsync(update, cancellationToken);

			return deployment;
		}
		
		// If there's NO new patch available and there's a local deployment 
		if (latestDeployment is not null)
		{
			// And the update hasn't been confirmed yet
			var update = new AppUpdateHistory(
				applicationName,
				latestDeployment!.Version,
				null);
			
			await _updateHistoryRepository.AddAsync(update, cancellationToken);
		}
		
		return null;
	}

	private async Task UndeployOldDeploymentsAsync(ApplicationName applicationName, CancellationToken cancellationToken)
	{
		// Runs before the new deployment is saved, so the query returns only the older ones; with
		// a keep count of 3, skipping 2 leaves the newest two beside the new one, and everything
		// from the third onward is undeployed.
		var toUndeployDeployments = (await _deploymentRepository
			.GetAllAsync(x => x.Application == applicationName, cancellationToken))
			.OrderByDescending(x => x.CreatedAt)
			.Skip(NumberOfVersionsToKeep - 1)
			.ToArray();

		foreach (var toUndeploy in toUndeployDeployments)
		{
			// Files are removed before the record, so a failed undeploy leaves the record in place
			// to be retried on a later pass.
			await _deploymentManager.UndeployAsync(toUndeploy, cancellationToken);
			await _deploymentRepository.DeleteAsync(toUndeploy, cancellationToken);
		}
	}
	
	/// <summary>
	/// Deploys files first and stores the record only afterwards, so a failed download or deploy
	/// leaves no repository entry pointing at a missing deployment.
	/// </summary>
	private async Task<AppDeployment> CreatePatchDeployment(ApplicationName applicationName, AppPatch patch, CancellationToken cancellationToken)
	{
		var deployment = new AppDeployment(applicationName, patch.Version, patch.Entrypoint);
		
		await _deploymentManager.DeployAsync(deployment, patch.DownloadUrl, cancellationToken);
		await _deploymentRepository.AddAsync(deployment, cancellationToken);
		
		return deployment;
	}
}
