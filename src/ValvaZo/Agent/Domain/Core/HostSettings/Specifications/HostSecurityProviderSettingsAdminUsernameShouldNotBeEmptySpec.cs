/*
 * Generic rule for any security-provider settings type. It fails when AdminUsername is null, empty
 * or only whitespace, so "  " is rejected.
 */
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostSecurityProviderSettingsAdminUsernameShouldNotBeEmptySpec<TSecurityProvider> : ISpecification<TSecurityProvider>
    where TSecurityProvider : IHostSettingsSecurityProvider
{
    public bool IsSatisfiedBy(TSecurityProvider instance)
    {
        return !string.IsNullOrWhiteSpace(instance.AdminUsername);
    }
}
