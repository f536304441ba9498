using ValvaZo.Agent.Domain.Core.HostSettings;

namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

/// <summary>
/// Identity provider located through a discovery endpoint. Only DiscoveryEndpoint is checked as a
/// URL, by HostSecurityProviderSettingsDiscoveryEndpointShouldBeValidUrlSpec.
/// </summary>
public record HostSettingsSecurityProviderDiscoverable: IHostSettingsSecurityProvider
{
    /// <summary>
    /// Fixed per type and has no setter.
    /// </summary>
    public string Provider { get; } = "RFC010002";
    public string? Issuer { get; set; }
    public string? AdminUsername { get; set; }
    public string? DisplayName { get; set; }
    public string? DiscoveryEndpoint { get; set; }
    public SecurityToken? SecurityToken { get; init; }
    public string? LicenseInfoUrl { get; init; }
    public string? BusinessObjectsConnectorUri { get; init; }
    public string? IntegrationsSetupUri { get; init; }
}
