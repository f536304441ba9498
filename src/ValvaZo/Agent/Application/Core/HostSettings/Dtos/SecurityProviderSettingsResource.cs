/*
 * Security provider settings: token issuer, token-creation and JSON Web Key Set endpoints, API
 * base URL, admin username and display name.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos;

public record SecurityProviderSettingsResource
{
    public string Issuer { get; set; }
    public string CreateTokenEndpoint { get; set; }
    public string JwksEndpoint { get; set; }
    public string ApiBaseUrl { get; set; }
    public string AdminUsername { get; set; }
    public string DisplayName { get; set; }
}
