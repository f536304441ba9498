/*
 * Gives the base URI at which a given application is reached.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public interface IHostAppBaseUriResolver
{
	Uri GetBaseUri(ApplicationName applicationName);
}
