using Refit;

namespace ValroVo.Agent.Application.Core.Common.SecurityProvider;

/// <summary>
/// Representa uma abstração que gerencia os acessos ao serviço Valrelin.Security.Provider
/// </summary>
[Headers("User-Agent: ValroVoAgent/1.0")]
public partial interface IValrelinSecurityProviderApi
{
    /// <summary>
    /// Solicita um token de acesso
    /// </summary>
    [Post("/v2/token")]
    [Headers("Content-Type: application/x-www-form-urlencoded;charset=UTF-8",
        "Authorization: Basic <CLIENT_CREDENTIALS_BASE64>")]
    Task<CreateTokenResponse> CreateTokenAsync([Body(BodySerializationMethod.UrlEncoded)] CreateTokenRequest request);
}
