using System.Text.Json.Serialization;
using Refit;

namespace ValroVo.Agent.Application.Core.Common.SecurityProvider;

/// <summary>
/// Representa uma requsição de token
/// </summary>
public class CreateTokenRequest
{
    /// <summary>
    /// Cria uma instancia da classe
    /// </summary>
    public CreateTokenRequest(string username, string password)
    {
        // The grant type is fixed to the password grant and has no setter, so every request made
        // with this type uses username and password.
        GrantType = "password";
        Username = username;
        Password = password;
    }

    /// <summary>
    /// O grant_type
    /// </summary>
    [JsonPropertyName("grant_type")]
    [AliasAs("grant_type")]
    public string GrantType { get; }
        
    /// <summary>
    /// Nome do usuário para autenticar
    /// </summary>
    [JsonPropertyName("username")]
    [AliasAs("username")]
    public string Username { get; set; }

    /// <summary>
    /// Senha do usuário para autenticar
    /// </summary>
    [JsonPropertyName("password")]
    [AliasAs("password")]
    public string Password { get; set; }
}
