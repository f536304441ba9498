/*
 * Generic rule that rejects an Issuer that is null, empty or whitespace, for any type implementing
 * the security-provider settings interface.
 */
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostSecurityProviderSettingsIssuerShouldNotBeEmptySpec<TSecurityProvider> : ISpecification<TSecurityProvider>
    where TSecurityProvider : IHostSettingsSecurityProvider
{
    public bool IsSatisfiedBy(TSecurityProvider instance)
    {
        return !string.IsNullOrWhiteSpace(instance.Issuer);
    }
}
