using System;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostSecurityProviderSettingsApiBaseUrlShouldBeValidUrlSpec : ISpecification<HostSettingsSecurityProvider>
{
    public bool IsSatisfiedBy(HostSettingsSecurityProvider instance)
    {
        // Null or relative values fail TryCreate and fall through to false.
        if (Uri.TryCreate(instance.ApiBaseUrl, UriKind.Absolute, out var apiBaseUrlUri))
        {
            if (apiBaseUrlUri.Scheme == Uri.UriSchemeHttp || apiBaseUrlUri.Scheme == Uri.UriSchemeHttps)
            {
                // Check if the original URI string is already normalized, including IDN
                return apiBaseUrlUri.AbsoluteUri == apiBaseUrlUri.OriginalString;
            }
        }

        return false;
    }
}
