/*
 * Checks security provider credentials against explicitly configured URLs rather than a discovery
 * document. Handle first confirms that the JWKS URL answers with a success status, then asks a
 * client created by the API factory for the create-token URL to issue a token. From the token it
 * returns the issuer and subject. Each failure maps to a coded ErrorMessage, and exceptions are
 * caught and reported with their text.
 */
using MediatR;
using ValvaZo.Agent.Application.Core.Common;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.CrossCutting.Core;
using ValvaZo.UpdateManager.ClientApi.Entities;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Refit;
using System.Threading;
using System.Threading.Tasks;
using static System.Environment;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.SecurityProvider;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderTokenInfo
{
public class GetSecurityProviderTokenInfoHandler : IRequestHandler<GetSecurityProviderTokenInfoQuery, OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
    {
        private readonly IValrelinSecurityProviderApiFactory _apiFactory;
        private readonly IStringLocalizer<Messages> _localizer;
        private readonly ILogger<GetSecurityProviderTokenInfoHandler> _logger;

        public GetSecurityProviderTokenInfoHandler(
            IValrelinSecurityProviderApiFactory apiFactory,
            IStringLocalizer<Messages> localizer,
            ILogger<GetSecurityProviderTokenInfoHandler> logger
        )
        {
            _apiFactory = apiFactory;
            _localizer = localizer;
            _logger = logger;
        }

        public async Task<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>> Handle(
            GetSecurityProviderTokenInfoQuery request,
            CancellationToken cancellationToken
        )
        {
            _logger.LogInformation("Query de consulta das informações do token do security provider : {0}{1}",
                NewLine,
                JsonConvert.SerializeObject(
                    new
                    {
                        request.JwksUrl,
                        request.CreateTokenUrl,
                        request.Username
                    }, Formatting.Indented));

            // Built before the try block; the constructor only receives the two request values
            // here.
            var createTokenRequest =
                new CreateTokenRequest(request.Username, request.Password);

            try
            {
                // Runs before any credentials are sent, so an unreachable JWKS endpoint returns
                // the jwks-endpoint code and the token call is never made.
                if (!await IsJwksReachable(request.JwksUrl))
                {
                    return new ErrorMessage
                    {
                        Code = "host-security-provider-settings-jwks-endpoint",
                        Message = _localizer.GetString(Messages.host_security_provider_settings_jwks_endpoint)
                    };
                }

                // The factory yields a client bound to the given base URL; the cancellation token
                // is passed only to this call.
                var createTokenResponse =
                    await _apiFactory.New(request.CreateTokenUrl)
                        .CreateTokenAsync(createTokenRequest, cancellationToken);

                // Any non-success status, such as 401 for bad credentials, maps to the token-info
                // code without a detailed message.
                if (!createTokenResponse.IsSuccessStatusCode)
                {
                    return new ErrorMessage
                    {
                        Code = "host-security-provider-settings-token-info",
                        Message = _localizer.GetString(Messages.host_security_provider_settings_token_info)
                    };
                }

                JwtSecurityToken securityToken = createTokenResponse.Content.GetSecurityToken();

                return new SecurityProviderTokenInfoResource
                {
                    Issuer = securityToken.Issuer,
                    Username = securityToken.Subject
                };
            }
            catch (Exception ex)
            {
                // Exceptions here include those thrown by the JWKS probe, so a malformed JWKS URL
                // reports the token-info code rather than the jwks-endpoint code.
                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-token-info",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_token_info),
                    DetailedMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Reachability means a success status on a plain GET; the body is not read or validated as
        /// a key set.
        /// </summary>
        private static async Task<bool> IsJwksReachable(string jwksUrl)
        {
            // A fresh HttpClient is created and disposed for each probe rather than taken from a
            // factory, and no cancellation token is passed to it.
            using var client = new HttpClient();

            HttpResponseMessage response = await client.GetAsync(jwksUrl);

            return response.IsSuccessStatusCode;
        }
    }
}
