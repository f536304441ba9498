/*
 * Builds the security provider settings a client can discover, in one resource. The named settings
 * are loaded in one repository call. From them come the issuer, endpoint, admin username, display
 * name, port and SSL certificate. The public URI comes from a separate PublicValroVoUri lookup,
 * falling back to a URL built from the port. License server data comes from sending
 * GetLicenseServerSettingsQuery through the mediator, so that handler's null result passes through
 * unchanged.
 */
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Helpers;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerSettings;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Extensions;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.Extensions;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableSettings;

public class GetSecurityProviderDiscoverableSettingsHandler(
    IAppSettingsRepository settingsRepository,
    ISender sender,
    ILogger<GetSecurityProviderDiscoverableSettingsHandler> logger) : IRequestHandler<GetSecurityProviderDiscoverableSettingsQuery, SecurityProviderDiscoverableSettingsResource>
{
    /// <summary>
    /// The URLS and ASPNETCORE_URLS entries are not read by name here; they reach GetHostPort as
    /// part of this set.
    /// </summary>
    private static readonly IEnumerable<string> s_settingsNames = [
        "Security__0__Issuer",
        "Security__0__DiscoveryEndpoint",
        "Security__0__AdminUsername",
        "Security__0__DisplayName",
        "URLS",
        "ASPNETCORE_URLS",
        "Kestrel__Certificates__Default__Path",
        "Kestrel__Certificates__Default__KeyPath",
        "Kestrel__Certificates__Default__Password"
        ];

    private readonly IAppSettingsRepository _settingsRepository = settingsRepository;
    private readonly ISender _sender = sender;
    private readonly ILogger<GetSecurityProviderDiscoverableSettingsHandler> _logger = logger;

    public async Task<SecurityProviderDiscoverableSettingsResource>
        Handle(GetSecurityProviderDiscoverableSettingsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca das configurações do provedor de segurança do Host: {@Request}", request);

        IEnumerable<AppSettings> settings = await _settingsRepository
            .GetManyByNameAsync(s_settingsNames, ApplicationName.ValroVo, cancellationToken);

        // The port is computed once and used both for Port and for the fallback public URI.
        var port = settings.GetHostPort();

        return new SecurityProviderDiscoverableSettingsResource
        {
            Issuer = settings.GetByName<string>("Security__0__Issuer"),
            AdminUsername = settings.GetByName<string>("Security__0__AdminUsername"),
            DiscoveryEndpoint = settings.GetByName<string>("Security__0__DiscoveryEndpoint"),
            DisplayName = settings.GetByName<string>("Security__0__DisplayName"),
            Port = port,
            PublicValroVoUri = await GetPublicValroVoUriAsync(port, cancellationToken),
            LicenseServer = await _sender.Send(new GetLicenseServerSettingsQuery(), cancellationToken),
            SslCertificate = GetSslCertificate(settings)
        };
    }

    /// <summary>
    /// Uses the stored public URI when present, otherwise a host URL built by UriHelper from the
    /// port.
    /// </summary>
    private async Task<string> GetPublicValroVoUriAsync(int port, CancellationToken cancellationToken)
    {
        var publicValroVoUriSetting = await _settingsRepository
                .GetByNameAsync("PublicValroVoUri", ApplicationName.ValroVo, cancellationToken);

        // A missing setting or null value falls back to the built URL; an empty stored string is
        // returned as is.
        return publicValroVoUriSetting?.Value?.ToString() ?? UriHelper.GetHostNameUrl(port, false);
    }

    /// <summary>
    /// Returns null when no certificate path is set; KeyPath and Password may still be null when a
    /// path exists.
    /// </summary>
    private static SslCertificateResource? GetSslCertificate(IEnumerable<AppSettings> settings)
    {
        var certPath = settings.GetByName<string>("Kestrel__Certificates__Default__Path");

        if (!string.IsNullOrEmpty(certPath))
        {
            return new SslCertificateResource
            {
                Path = certPath,
                KeyPath = settings.GetByName<string>("Kestrel__Certificates__Default__KeyPath"),
                Password = settings.GetByName<string>("Kestrel__Certificates__Default__Password")
            };
        }

        return null;
    }
}
