using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.Extensions;
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public class HostAppBaseUriResolver : IHostAppBaseUriResolver
{
    private static readonly string[] s_hostAppPortSettingsKeys = [
        "ASPNETCORE_URLS",
        "URLS"
    ];

    private readonly IAppSettingsRepository _repository;
    private readonly ILogger<HostAppBaseUriResolver> _logger;
    private Uri? _baseUri = null;
    private ApplicationName? _baseUriApplication = null;

    public HostAppBaseUriResolver(IAppSettingsRepository repository, ILogger<HostAppBaseUriResolver> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public Uri GetBaseUri(ApplicationName applicationName)
    {
        // Blocks on the async path so callers get a synchronous API.
        return GetBaseUriAsync(applicationName).GetAwaiter().GetResult();
    }



    private async Task<Uri> GetBaseUriAsync(ApplicationName applicationName)
    {
        // The resolved address is cached for the lifetime of this instance, for the application
        // it was resolved for; a call for another application resolves its own settings.
        if (_baseUri is not null && _baseUriApplication == applicationName)
            return _baseUri;

        // Carregar um appSetting específico
        var appSettings = await _repository.GetManyByNameAsync(s_hostAppPortSettingsKeys, applicationName);

        // Recupera a URL do host se configurada.
        string hostUrl = appSettings.GetHostUrls();

        // Resolve o hostname da máquina atual pelo DNS.
        string hostName = await GetHostNameAsync();

        // Modificar o host_url para que o url final contenha o hostname e porta antiga, se houver.
        string baseUri = Regex.Replace(hostUrl, @"^(http+s?://)([^:/]*)(:?\d*)$", "${1}" + hostName + "${3}", RegexOptions.None, TimeSpan.FromSeconds(1));
        _baseUri = new Uri(baseUri);
        _baseUriApplication = applicationName;
        return _baseUri;
    }

    /// <summary>
    /// Recupera o HostName da máquina do computador atual em que a aplicação esta sendo executada
    /// </summary>
    private async Task<string> GetHostNameAsync()
    {
        try
        {
            // Obter o DNS.
            return (await Dns.GetHostEntryAsync(string.Empty)).HostName;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Falha na resolução do hostname pelo DNS. Usando localhost (127.0.0.1) como fallback");
            return IPAddress.Loopback.ToString();
        }
    }
}
