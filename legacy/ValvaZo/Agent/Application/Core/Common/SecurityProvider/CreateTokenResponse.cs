/*
 * Deserializes a token endpoint's JSON reply and can parse its access token into a JWT object so
 * its claims can be read.
 */
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;

namespace ValvaZo.Agent.Application.Core.Common.SecurityProvider
{
    public record CreateTokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Returns null when there is no access token to parse.
        /// </summary>
        public JwtSecurityToken GetSecurityToken()
        {
            if (string.IsNullOrWhiteSpace(AccessToken)) return null;

            var handler = new JwtSecurityTokenHandler();
            // ReadJwtToken only decodes the token and does not validate its signature or lifetime,
            // and it throws if the string is not a well-formed JWT.
            return handler.ReadJwtToken(AccessToken);
        }
    }
}
