/*
 * Accepts a discoverable provider's discovery endpoint only when it parses as an absolute http or
 * https URI written in canonical form; a null endpoint fails the parse and yields false.
 */
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostSecurityProviderSettingsDiscoveryEndpointShouldBeValidUrlSpec : ISpecification<HostSettingsSecurityProviderDiscoverable>

{
    public bool IsSatisfiedBy(HostSettingsSecurityProviderDiscoverable instance)
    {
        if (Uri.TryCreate(instance.DiscoveryEndpoint, UriKind.Absolute, out var uri))
        {
            if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                return uri.AbsoluteUri == uri.OriginalString;
            }
        }

        return false;
    }
}
