using Microsoft.Extensions.Localization;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Provider.HttpServices.Services;

/// <summary>
/// Lê as configurações do servidor de licenças no endereço de informações de licença.
/// </summary>
public class LicenseServerSettingsApi(HttpClient httpClient, IStringLocalizer<Messages> localizer)
    : BaseHttpClientService(httpClient, localizer), ILicenseServerSettingsApi
{
    public Task<HostLicenseServerSettings> GetSettingsAsync(string lsInfoUri, SecurityToken securityToken, CancellationToken cancellationToken)
        => GetAuthorizedAsync<HostLicenseServerSettings>(lsInfoUri, securityToken, cancellationToken);
}
