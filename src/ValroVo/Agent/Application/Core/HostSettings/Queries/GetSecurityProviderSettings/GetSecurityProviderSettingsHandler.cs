/*
 * Loads the Host application's security provider settings from the settings repository in one
 * batch lookup and maps each named value onto a SecurityProviderSettingsResource. The query
 * carries no data: the handler only logs it, fetches the six names in s_settingsNames, and reads
 * each value back by the same literal name. The only return path in Handle builds the resource, so
 * this handler never produces the ErrorMessage branch of the result.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Extensions;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderSettings;

public class GetSecurityProviderSettingsHandler : IRequestHandler<GetSecurityProviderSettingsQuery, OneOf<SecurityProviderSettingsResource, ErrorMessage>>
{
    /// <summary>
    /// These are the names requested from the repository. Each must match a literal read in Handle,
    /// because a name that is mapped there but missing here is never fetched.
    /// </summary>
    private static readonly IEnumerable<string> s_settingsNames = new[]
    {
        "Security__0__Issuer",
        "Security__0__CreateTokenEndpoint",
        "Security__0__JwksEndpoint",
        "Security__0__ApiBaseUrl",
        "Security__0__AdminUsername",
        "Security__0__DisplayName"
    };

    private readonly IAppSettingsRepository _settingsRepository;
    private readonly ILogger<GetSecurityProviderSettingsHandler> _logger;

    public GetSecurityProviderSettingsHandler(
        IAppSettingsRepository settingsRepository,
        ILogger<GetSecurityProviderSettingsHandler> logger)
    {
        _settingsRepository = settingsRepository;
        _logger = logger;
    }

    public async Task<OneOf<SecurityProviderSettingsResource, ErrorMessage>> Handle(GetSecurityProviderSettingsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca das configurações do provedor de segurança do Host : {NewLine}{@Request}", Environment.NewLine, request);
        // Passing ApplicationName.Host limits the lookup to settings stored for the Host
        // application.
        var securityProviderSettings = await _settingsRepository.GetManyByNameAsync(s_settingsNames, ApplicationName.Host, cancellationToken);

        return new SecurityProviderSettingsResource
        {
            Issuer = securityProviderSettings.GetByName<string>("Security__0__Issuer"),
            AdminUsername = securityProviderSettings.GetByName<string>("Security__0__AdminUsername"),
            JwksEndpoint = securityProviderSettings.GetByName<string>("Security__0__JwksEndpoint"),
            ApiBaseUrl = securityProviderSettings.GetByName<string>("Security__0__ApiBaseUrl"),
            CreateTokenEndpoint = securityProviderSettings.GetByName<string>("Security__0__CreateTokenEndpoint"),
            DisplayName = securityProviderSettings.GetByName<string>("Security__0__DisplayName")
        };
    }
}
