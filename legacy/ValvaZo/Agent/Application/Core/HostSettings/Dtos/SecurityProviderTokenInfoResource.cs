/*
 * Carries the issuer and username associated with a security provider token.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos
{
    public record SecurityProviderTokenInfoResource
    {
        public string Issuer { get; set; }
        public string Username { get; set; }
    }
}
