/*
 * Fails only when DisplayName is null or empty. Unlike the username and issuer rules it uses
 * IsNullOrEmpty, so a whitespace-only name passes.
 */
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostSecurityProviderSettingsDisplayNameShouldNotBeEmptySpec<TSecurityProvider> : ISpecification<TSecurityProvider>
    where TSecurityProvider : IHostSettingsSecurityProvider
{
    public bool IsSatisfiedBy(TSecurityProvider instance)
    {
        return !string.IsNullOrEmpty(instance.DisplayName);
    }
}
