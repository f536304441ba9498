/*
 * Serves the Host's security provider settings. The handler fetches six named settings for
 * ApplicationName.Host from the app settings repository in one call, then copies each value by
 * name into a SecurityProviderSettingsResource. That resource is returned directly and converts
 * implicitly to the success side of the OneOf result.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Domain.Core.Common.Extensions;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderSettings;

[ExcludeFromCodeCoverage]
public class GetSecurityProviderSettingsHandler : IRequestHandler<GetSecurityProviderSettingsQuery, OneOf<SecurityProviderSettingsResource, ErrorMessage>>
{
    private readonly IAppSettingsRepository _settingsRepository;
    private readonly ILogger<GetSecurityProviderSettingsHandler> _logger;

    /// <summary>
    /// Names fetched in the single repository call; any name read in Handle must also appear here,
    /// since values are looked up only in the set this call returns.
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
    
    
    public GetSecurityProviderSettingsHandler(IAppSettingsRepository settingsRepository, ILogger<GetSecurityProviderSettingsHandler> logger)
    {
        _settingsRepository = settingsRepository;
        _logger = logger;
    }
    
    public async Task<OneOf<SecurityProviderSettingsResource, ErrorMessage>> Handle(GetSecurityProviderSettingsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca das configurações do provedor de segurança do Host : {NewLine}{@Request}", Environment.NewLine, request);
        var settings = await _settingsRepository.GetManyByNameAsync(s_settingsNames, ApplicationName.Host, cancellationToken);

        // Each property takes the value stored under its setting name, read as a string; the order
        // here need not match s_settingsNames because lookup is by name.
        return new SecurityProviderSettingsResource
        {
            Issuer = settings.GetByName<string>("Security__0__Issuer"),
            AdminUsername = settings.GetByName<string>("Security__0__AdminUsername"),
            JwksEndpoint = settings.GetByName<string>("Security__0__JwksEndpoint"),
            ApiBaseUrl = settings.GetByName<string>("Security__0__ApiBaseUrl"),
            CreateTokenEndpoint = settings.GetByName<string>("Security__0__CreateTokenEndpoint"),
            DisplayName = settings.GetByName<string>("Security__0__DisplayName")
        };
    }
}
