/*
 * Carries the security provider's settings: the issuer, token and JWKS endpoints, the API base
 * URL, the admin username and a display name.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos
{
    public record SecurityProviderSettingsResource
    {
        public string Issuer { get; set; }
        public string CreateTokenEndpoint { get; set; }
        public string JwksEndpoint { get; set; }
        public string ApiBaseUrl { get; set; }
        public string AdminUsername { get; set; }
        public string DisplayName { get; set; }
    }
}
