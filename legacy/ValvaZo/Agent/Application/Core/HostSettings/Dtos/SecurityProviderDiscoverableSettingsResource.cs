/*
 * Nullable settings describing a security provider: issuer, discovery endpoint, admin username and
 * display name.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos
{
    public record SecurityProviderDiscoverableSettingsResource
    {
        public string? Issuer { get; set; }

        public string? DiscoveryEndpoint { get; set; }

        public string? AdminUsername { get; set; }

        public string? DisplayName { get; set; }
    }
}
