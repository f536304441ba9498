/*
 * Checks for a newer patch and deploys it, where null means nothing was deployed.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.Common;

public interface IUpdateManager
{
	Task<AppDeployment?> FindAndDeployAsync(ApplicationName applicationName, CancellationToken cancellationToken);
}
