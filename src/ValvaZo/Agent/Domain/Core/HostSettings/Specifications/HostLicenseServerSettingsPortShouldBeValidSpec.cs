/*
 * Passes when no port is set or when it lies in 1 to 65535, so 0 and negative values fail. &&
 * binds tighter than ||, so the null test stands on its own.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostLicenseServerSettingsPortShouldBeValidSpec : ISpecification<HostLicenseServerSettings>
{
    public bool IsSatisfiedBy(HostLicenseServerSettings instance)
    {
        return instance.Port == null || instance.Port > 0 && instance.Port <= 65535;
    }
}
