/*
 * Passes when the license server host name is null or empty, or when Uri.CheckHostName recognises
 * it as a DNS name or IP address. For example, "bad host" yields Unknown and fails.
 */
using System;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

public class HostLicenseServerSettingsHostNameShouldBeValidSpec : ISpecification<HostLicenseServerSettings>
{
    public bool IsSatisfiedBy(HostLicenseServerSettings instance)
    {
        return string.IsNullOrEmpty(instance.HostName) || Uri.CheckHostName(instance.HostName) != UriHostNameType.Unknown;
    }
}
