/*
 * Checks whether a security provider API base URL is usable by calling its users endpoint. It
 * appends a fixed path to the trimmed base URL, builds a Refit client through the factory and
 * sends a request. A 404, either returned or thrown, means the URL is judged wrong. Any other
 * response counts as valid. Other failures return a localized ErrorMessage that includes the
 * exception's messages.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.SecurityProvider;
using ValvaZo.Agent.CrossCutting.Core;
using ValroVo.Agent.Domain.Core.Common.Helpers;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Refit;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetIsValidSecurityProviderAppBaseUrl
{
    public class GetIsValidSecurityProviderAppBaseUrlHandler : IRequestHandler<GetIsValidSecurityProviderAppBaseUrlQuery, OneOf<bool, ErrorMessage>>
    {
        /// <summary>
        /// The users path is appended after trailing slashes are removed, so a base URL ending in
        /// "/" does not produce a double slash.
        /// </summary>
        internal const string ValrelinProductsUserInformationApi = "/api/framework/v1/users";
        private readonly IValrelinSecurityProviderApiFactory _apiFactory;
        private readonly IStringLocalizer<Messages> _localizer;
        private readonly ILogger<GetIsValidSecurityProviderAppBaseUrlHandler> _logger;

        public GetIsValidSecurityProviderAppBaseUrlHandler(IValrelinSecurityProviderApiFactory apiFactory, IStringLocalizer<Messages> localizer, ILogger<GetIsValidSecurityProviderAppBaseUrlHandler> logger)
        {
            _apiFactory = apiFactory;
            _localizer = localizer;
            _logger = logger;
        }

        public async Task<OneOf<bool, ErrorMessage>> Handle(GetIsValidSecurityProviderAppBaseUrlQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de verificação da url api base do Provedor de Segurança: {@Request}", new { request.ApiBaseUrl });

            try
            {
                var api = _apiFactory.New(request.ApiBaseUrl.TrimEnd('/') + ValrelinProductsUserInformationApi);
                var response = await api.GetUsersAsync();

                // A 404 from the users endpoint means the base URL does not point at the expected
                // API.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return new ErrorMessage
                    {
                        Code = "host-security-provider-settings-check-api-base",
                        Message = _localizer.GetString(Messages.host_security_provider_settings_check_api_base)
                    };
                }

                // Any other status, including an authorization failure, still proves the endpoint
                // exists, so the URL is accepted.
                return true;
            }
            catch (ApiException ex)
            {
                // An HTTP failure thrown by Refit returns false only for 404 and true for every
                // other status, using the boolean case rather than an ErrorMessage.
                return ex.StatusCode != HttpStatusCode.NotFound;
            }
            catch (Exception ex)
            {
                // Network, URL or other non-HTTP failures are logged as warnings, and their full
                // exception messages are returned as detail.
                _logger.LogWarning(ex, "Falha no teste de conexão ao provedor de segurança");

                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-check-api-base",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_check_api_base),
                    DetailedMessage = ExceptionHelpers.GetAllMessages(ex)
                };
            }
        }
    }
}
