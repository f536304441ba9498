/*
 * Talks to the ValroVo API, checking reachability through a health-check path and registering a
 * connector URL, each returning an OperationResult.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public interface IValroVoApiService
{
	Task<OperationResult> EnsureConnectionAsync(
		string healthCheckPath,
		CancellationToken cancellationToken);
	
	Task<OperationResult> RegisterConnectorsAsync(
		string connectorUrl,
		CancellationToken cancellationToken);
}
