/*
 * Accepts a discovery endpoint only when it is an absolute http or https URI already written in
 * normalized form.
 */
using ValvaZo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Specifications;

public class HostSecurityProviderSettingsDiscoveryEndpointShouldBeValidUrlSpec: ISpecification<HostSettingsSecurityProviderDiscoverable>
{
    public bool IsSatisfiedBy(HostSettingsSecurityProviderDiscoverable instance)
    {
        if(Uri.TryCreate(instance.DiscoveryEndpoint, UriKind.Absolute, out var result) &&
            (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps))
        {
            return result.AbsoluteUri == result.OriginalString;
        }
        return false;
    }
}
