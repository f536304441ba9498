/*
 * Checks whether a security-provider base URL is usable by calling the users API under it. A
 * result of true means something answered there; an ErrorMessage means the address gave 404 on a
 * received response or the call failed outright. The URL is trimmed and joined with the fixed
 * users path, then sent through a client made for that address by the factory. Refit errors,
 * transport failures rethrown from the response, and any other exception are each mapped to a
 * result, so callers get a value rather than an exception.
 */
namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetIsValidSecurityProviderAppBaseUrl;

using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using OneOf;
using Refit;
using ValroVo.Agent.Application.Core.Common.SecurityProvider;
using ValroVo.Agent.Domain.Core.Common.Helpers;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.CrossCutting.Core;

public class GetIsValidSecurityProviderAppBaseUrlHandler(
    IValrelinSecurityProviderApiFactory apiFactory,
    IStringLocalizer<Messages> localizer,
    ILogger<GetIsValidSecurityProviderAppBaseUrlHandler> logger) : IRequestHandler<GetIsValidSecurityProviderAppBaseUrlQuery, OneOf<bool, ErrorMessage>>
{
    private readonly IValrelinSecurityProviderApiFactory _apiFactory = apiFactory;
    private readonly IStringLocalizer<Messages> _localizer = localizer;
    private readonly ILogger<GetIsValidSecurityProviderAppBaseUrlHandler> _logger = logger;
    /// <summary>
    /// Path appended to the trimmed base URL; its leading slash supplies the separator.
    /// </summary>
    internal const string ValrelinProductsUserInformationApi = "/api/framework/v1/users";

    public async Task<OneOf<bool, ErrorMessage>> Handle(GetIsValidSecurityProviderAppBaseUrlQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de verificação da url api base do Provedor de Segurança: {@Request}", new { request.ApiBaseUrl });

        try
        {
            var apiBaseUrl = request.ApiBaseUrl.TrimEnd('/');
            var response = await _apiFactory
                .New(apiBaseUrl + ValrelinProductsUserInformationApi)
                .GetUsersAsync();
            // Refit keeps a transport failure in the response: rethrown, it reaches the catch below.
            if (!response.IsReceived) throw response.Error!;
            // Only 404 on a received response is treated as a wrong base URL here.
            if (response.StatusCode == HttpStatusCode.NotFound) {
                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-check-api-base",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_check_api_base),
                };
            }

            // Any other received status, such as 401 or 500, still counts as valid because the
            // server answered.
            return true;
            
        }
        catch (ApiException ex)
        {
            // A Refit exception gives false only for 404 and true for any other status.
            return ex.StatusCode != HttpStatusCode.NotFound;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Falha no teste de conexão ao provedor de segurança");

            // DetailedMessage carries the text gathered by ExceptionHelpers.GetAllMessages, while
            // Code and Message match the 404 branch.
            return new ErrorMessage
            {
                Code = "host-security-provider-settings-check-api-base",
                Message = _localizer.GetString(Messages.host_security_provider_settings_check_api_base),
                DetailedMessage = ExceptionHelpers.GetAllMessages(ex)
            };
        }
    }
}
