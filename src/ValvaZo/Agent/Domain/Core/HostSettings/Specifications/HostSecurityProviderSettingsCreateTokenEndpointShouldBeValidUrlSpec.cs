using System;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostSecurityProviderSettingsCreateTokenEndpointShouldBeValidUrlSpec : ISpecification<HostSettingsSecurityProvider>
{
    public bool IsSatisfiedBy(HostSettingsSecurityProvider instance)
    {
        // Same rule as ApiBaseUrl: absolute http or https only, with null or relative values
        // rejected.
        if (Uri.TryCreate(instance.CreateTokenEndpoint, UriKind.Absolute, out var createTokenEndpointUri))
        {
            // The text must already be in normalized form, so uppercase hosts or a missing root
            // slash are rejected.
            if (createTokenEndpointUri.Scheme == Uri.UriSchemeHttp || createTokenEndpointUri.Scheme == Uri.UriSchemeHttps)
            {
                // Check if the original URI string is already normalized, including IDN
                return createTokenEndpointUri.AbsoluteUri == createTokenEndpointUri.OriginalString;
            }
        }

        return false;
    }
}
