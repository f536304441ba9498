/*
 * Retrieves discovery metadata for a security provider from a discovery URL using a username and
 * password.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public interface ISecurityProviderDiscoveryApi
{
	Task<HostSettingsSecurityProviderDiscoverable> GetDiscoveryMetadataAsync(
		string discoveryUrl,
		string username,
		string password,
		CancellationToken cancellationToken);
}
