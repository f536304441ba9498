/*
 * Two calls: one resolves an integration URI using a security token, and the other registers
 * public and health-check URIs at a setup URI.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public interface IIntegrationSetupApi
{
	Task<string> GetIntegrationUriAsync(
		string integrationsUri,
		SecurityToken securityToken,
		CancellationToken cancellationToken);
	
	Task<OperationResult> ConfigureIntegrationEndpointsAsync(
		string integrationSetupUri, 
		string publicUri, 
		string healthCheckUri,
		CancellationToken cancellationToken);
}
