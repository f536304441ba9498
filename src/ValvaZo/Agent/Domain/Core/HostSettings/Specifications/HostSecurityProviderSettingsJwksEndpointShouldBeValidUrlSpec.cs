/*
 * Validates JwksEndpoint like the other endpoint rules: it must be absolute http or https and
 * unchanged by Uri normalisation. Escaping counts too: a space in the path appears as %20 in
 * AbsoluteUri, so an unescaped space fails.
 */
using System;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostSecurityProviderSettingsJwksEndpointShouldBeValidUrlSpec : ISpecification<HostSettingsSecurityProvider>
{
    public bool IsSatisfiedBy(HostSettingsSecurityProvider instance)
    {
        if (Uri.TryCreate(instance.JwksEndpoint, UriKind.Absolute, out var jwksEndpointUri))
        {
            if (jwksEndpointUri.Scheme == Uri.UriSchemeHttp || jwksEndpointUri.Scheme == Uri.UriSchemeHttps)
            {
                // Check if the original URI string is already normalized, including IDN
                return jwksEndpointUri.AbsoluteUri == jwksEndpointUri.OriginalString;
            }
        }

        return false;
    }
}
