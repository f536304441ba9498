/*
 * Discoverable security provider settings, which the discovery endpoint spec validates; Provider
 * comes from a fixed private field, while every other value is settable and nullable.
 */
namespace ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostSettingsSecurityProviderDiscoverable : IHostSettingsSecurityProvider
{
    private readonly string _provider = "RFC010002";

    public string Provider => _provider;

    public string? Issuer { get; set; }
    public string? AdminUsername { get; set; }
    public string? DisplayName { get; set; }
    public string? DiscoveryEndpoint { get; set; }
}
