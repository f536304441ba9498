/*
 * Fetches host license server settings from the given info URI, passing a security token.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public interface ILicenseServerSettingsApi
{
	Task<HostLicenseServerSettings> GetSettingsAsync(
		string lsInfoUri, 
		SecurityToken securityToken,
		CancellationToken cancellationToken);
}
