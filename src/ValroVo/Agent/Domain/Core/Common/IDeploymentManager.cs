/*
 * Contract to deploy an application version from a download URL and to undeploy it.
 */
namespace ValroVo.Agent.Domain.Core.Common;

public interface IDeploymentManager
{
	Task DeployAsync(AppDeployment deployment, Uri downloadUrl, CancellationToken cancellationToken);

	Task UndeployAsync(AppDeployment deployment, CancellationToken cancellationToken);
}
