using System.IdentityModel.Tokens.Jwt;
using System.Text.Json.Serialization;

namespace ValroVo.Agent.Application.Core.Common.SecurityProvider;

/// <summary>
/// Represents a token creation response
/// </summary>
public record CreateTokenResponse
{
    /// <summary>
    /// Returns a <see cref="JwtSecurityToken"/> from <see cref="AccessToken"/>
    /// </summary>
    public JwtSecurityToken? GetSecurityToken()
    { 
        // An empty or whitespace access token yields null instead of letting the handler throw.
        if (string.IsNullOrWhiteSpace(AccessToken)) {
            return null;
        }
            
        var handler = new JwtSecurityTokenHandler();
        // ReadJwtToken only parses the token and does not validate its signature or lifetime;
        // malformed input throws.
        return handler.ReadJwtToken(AccessToken);
    }
        
    /// <summary>
    /// An access token.
    /// </summary>
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; }

    /// <summary>
    /// A refresh token.
    /// </summary>
    [JsonPropertyName("refresh_token")]
    public string RefreshToken { get; set; }

    /// <summary>
    /// VALRELIN ID access scope.
    /// </summary>
    [JsonPropertyName("scope")]
    public string Scope { get; set; }

    /// <summary>
    /// This field indicates the method that should be used use the access token.
    /// It is what is usually referred to as authorization scheme.
    /// </summary>
    [JsonPropertyName("token_type")]
    public string TokenType { get; set; }

    /// <summary>
    /// The token duration time in seconds.
    /// </summary>
    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }
}
