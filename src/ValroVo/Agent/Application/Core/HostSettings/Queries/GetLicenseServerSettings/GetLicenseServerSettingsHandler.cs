/*
 * Reads the license server settings for ValroVo from the settings repository and builds a resource
 * from them. The four names are fetched in one call, and each value is then taken from that list
 * by name. The result is null unless both the IP and the port are present.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Extensions;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerSettings;

public class GetLicenseServerSettingsHandler(
    IAppSettingsRepository settingsRepository,
    ILogger<GetLicenseServerSettingsHandler> logger) : IRequestHandler<GetLicenseServerSettingsQuery, LicenseServerSettingsResource>
{
    private IAppSettingsRepository _settingsRepository = settingsRepository;
    private ILogger<GetLicenseServerSettingsHandler> _logger = logger;

    /// <summary>
    /// The four setting names loaded together in one repository call.
    /// </summary>
    private static readonly IEnumerable<string> s_settingsNames = [
        "License__Defaults__ServerIp", 
        "License__Defaults__ServerPort", 
        "License__Defaults__CNPJ",
        "License__Defaults__ValrelinId"
        ];

    public async Task<LicenseServerSettingsResource> Handle(GetLicenseServerSettingsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query para busca de configurações do servidor de licenças");

        // ToList materializes the results once, so each GetByName call reads the same in-memory
        // list.
        IEnumerable<AppSettings> settings = (await _settingsRepository
            .GetManyByNameAsync(s_settingsNames, ApplicationName.ValroVo, cancellationToken)).ToList();

        var serverIp = settings.GetByName<string>("License__Defaults__ServerIp");
        // The port is read as a double; e.g. 8080.0 becomes 8080 after the cast, and a null value
        // gives a null port.
        int? serverPort = settings.GetByName<double?>("License__Defaults__ServerPort")
            is double value
                ? (int)value
                : null;

        // Both address and port are required; if either is missing the whole resource is null,
        // even when CNPJ or ValrelinId are set.
        if (!string.IsNullOrEmpty(serverIp) && serverPort != null)
        {
            return new LicenseServerSettingsResource
            {
                ServerIp = serverIp,
                ServerPort = serverPort,
                Cnpj = settings.GetByName<string>("License__Defaults__CNPJ"),
                ValrelinId = settings.GetByName<string>("License__Defaults__ValrelinId"),
            };
        }

        // Callers such as the discoverable-settings handler receive this null as the LicenseServer
        // value.
        return null;

    }
}
