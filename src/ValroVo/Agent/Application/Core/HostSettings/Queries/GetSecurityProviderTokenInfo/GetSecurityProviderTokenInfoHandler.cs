/*
 * Tests a security provider connection using endpoints and credentials supplied by the caller, and
 * reports the issuer and subject of the token it gets back. Handle first checks that the JWKS URL
 * answers with a success status. It then builds an API client for the create-token URL through the
 * factory and requests a token with the given username and password. Each failure becomes an
 * ErrorMessage with a localized message instead of propagating: an unreachable JWKS endpoint, a
 * non-success token response, or any thrown exception.
 */
using System.Net.Http;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Application.Core.Common.SecurityProvider;
using ValroVo.Agent.Domain.Core.Common.Helpers;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderTokenInfo;

public class GetSecurityProviderTokenInfoHandler : IRequestHandler<GetSecurityProviderTokenInfoQuery, OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
{
    private IValrelinSecurityProviderApiFactory _apiFactory;
    private IStringLocalizer<Messages> _localizer;
    private ILogger<GetSecurityProviderTokenInfoHandler> _logger;

    public GetSecurityProviderTokenInfoHandler(
        IValrelinSecurityProviderApiFactory apiFactory,
        IStringLocalizer<Messages> localizer,
        ILogger<GetSecurityProviderTokenInfoHandler> logger)
    {
        _apiFactory = apiFactory;
        _localizer = localizer;
        _logger = logger;
    }

    public async Task<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>> Handle(GetSecurityProviderTokenInfoQuery request, CancellationToken cancellationToken)
    {
        // The with-expression logs a copy whose Password is null, so the password stays out of the
        // log while request still holds it for the token call.
        _logger.LogInformation("Query de consulta das informações do token do security provider : {NewLine}{@Request}", Environment.NewLine, request with { Password = null });
        var createTokenRequest = new CreateTokenRequest(request.Username, request.Password);

        try
        {
            // The JWKS check runs first, so a bad JWKS URL gets its own error code before any
            // credentials are sent.
            var jwksEndpointIsReachable = await IsJwksReachable(request.JwksUrl);
            
            if (!jwksEndpointIsReachable)
            {
                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-jwks-endpoint",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_jwks_endpoint)
                };
            }
            
            var response = await _apiFactory
                .New(request.CreateTokenUrl)
                .CreateTokenAsync(createTokenRequest, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-token-info",
                    Message = _localizer.GetString(Messages.FailedToGetTokenInformation)
                };
            }

            // The successful response body is parsed into a JWT; its Issuer and Subject become the
            // reported issuer and username.
            var jwtToken = response.Content!.GetSecurityToken();

            return new SecurityProviderTokenInfoResource
            {
                Issuer = jwtToken.Issuer,
                Username = jwtToken.Subject
            };
        }
        catch (Exception e)
        {
            // This handler catches any exception from the reachability check, the token call or
            // the token parsing. For example, a null or relative JwksUrl makes GetAsync throw, and
            // the catch reports it under the same token-info code as a failed token request.
            _logger.LogWarning(e, "Falha no teste de conexão ao provedor de segurança");

            return new ErrorMessage
            {
                Code = "host-security-provider-settings-token-info",
                Message = _localizer.GetString(Messages.FailedToGetTokenInformation),
                DetailedMessage = e.GetAllMessages()
            };
        }
    }
    
    /// <summary>
    /// The endpoint counts as reachable only when the GET returns a 2xx status. Any other status
    /// returns false, while network errors throw up to the catch in Handle.
    /// </summary>
    private static async Task<bool> IsJwksReachable(string jwksUrl)
    {
        using var httpClient = new HttpClient();
        var response = await httpClient.GetAsync(jwksUrl);
        
        return response.IsSuccessStatusCode;
    }
}
