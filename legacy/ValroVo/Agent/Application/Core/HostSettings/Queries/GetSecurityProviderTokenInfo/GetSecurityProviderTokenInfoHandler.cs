/*
 * Tests a security provider connection using the URLs and credentials in the query. The handler
 * first checks that the JWKS URL answers with a success status, then asks the token endpoint for a
 * token and reports its issuer and subject. Failures come back as an ErrorMessage rather than an
 * exception: an unreachable JWKS URL, a failed token response, or an exception thrown along the
 * way.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.SecurityProvider;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.CrossCutting.Core;
using ExceptionHelpers = ValroVo.Agent.Domain.Core.Common.Helpers.ExceptionHelpers;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderTokenInfo;

[ExcludeFromCodeCoverage]
public class GetSecurityProviderTokenInfoHandler : IRequestHandler<GetSecurityProviderTokenInfoQuery, OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
{
    private readonly IValrelinSecurityProviderApiFactory _apiFactory;
    private readonly IStringLocalizer<Messages> _localizer;
    private readonly ILogger<GetSecurityProviderTokenInfoHandler> _logger;
    
    public GetSecurityProviderTokenInfoHandler(IValrelinSecurityProviderApiFactory apiFactory, 
        IStringLocalizer<Messages> localizer, 
        ILogger<GetSecurityProviderTokenInfoHandler> logger)
    {
        _apiFactory = apiFactory;
        _localizer = localizer;
        _logger = logger;
    }
    public async Task<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>> Handle(GetSecurityProviderTokenInfoQuery request, CancellationToken cancellationToken)
    {
        // Logs only the URLs and the username from the request, so the password is left out of the
        // log.
        _logger.LogInformation("Query de consulta das informações do token do security provider : {NewLine}{@Request}", Environment.NewLine,
            new { request.JwksUrl, request.CreateTokenUrl, request.Username });
        var createTokenRequest = new CreateTokenRequest(request.Username, request.Password);

        try
        {
            // The JWKS check runs before the token call, so an unreachable JWKS URL returns its
            // own error code without contacting the token endpoint.
            if (!await IsJwksReachable(request.JwksUrl))
            {
                return new ErrorMessage { Code = "host-security-provider-settings-jwks-endpoint", Message = _localizer.GetString(Messages.host_security_provider_settings_jwks_endpoint) };
            }
            
            var api = _apiFactory.New(request.CreateTokenUrl);
            var result = await api.CreateTokenAsync(createTokenRequest, cancellationToken);
            
            if (!result.IsSuccessStatusCode)
            {
                return new ErrorMessage { Code = "host-security-provider-settings-token-info", Message = _localizer.GetString(Messages.FailedToGetTokenInformation) };
            }
            
            // The token's Subject is reported as the username.
            var securityToken = result.Content.GetSecurityToken();
            return new SecurityProviderTokenInfoResource
            {
                Issuer = securityToken.Issuer,
                Username = securityToken.Subject
            };
        }
        catch (Exception ex)
        {
            // Catches exceptions from both HTTP calls and from reading the token, logs them as a
            // warning, and returns the same code as a failed token response, adding every
            // exception message as detail.
            _logger.LogWarning(ex, "Falha no teste de conexão ao provedor de segurança");
            
            return new ErrorMessage
            {
                Code = "host-security-provider-settings-token-info", 
                Message = _localizer.GetString(Messages.FailedToGetTokenInformation), 
                DetailedMessage = ExceptionHelpers.GetAllMessages(ex)
            };
        }
    }
    
    /// <summary>
    /// Counts the JWKS URL as reachable when a GET returns a success status; the body is not read,
    /// and a failed request throws into Handle's catch.
    /// </summary>
    private static async Task<bool> IsJwksReachable(string jwksUrl)
    {
        using var client = new HttpClient();
        var response = await client.GetAsync(jwksUrl);
        return response.IsSuccessStatusCode;
    }
}
