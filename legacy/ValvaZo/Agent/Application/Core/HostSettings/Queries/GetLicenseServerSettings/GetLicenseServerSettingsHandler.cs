/*
 * Builds a LicenseServerSettingsResource from three Agent settings fetched in a single repository
 * call, then picks each value out of that result by key with the GetByName extension. The host,
 * the CNPJ (stored in FederalId) and the port come from the License__Defaults__ keys. The port is
 * read as a long and narrowed to int. Only the resource branch of the OneOf is produced here, and
 * exceptions from the repository or the extension propagate to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerSettings
{
    public class GetLicenseServerSettingsHandler : IRequestHandler<GetLicenseServerSettingsQuery, OneOf<LicenseServerSettingsResource, ErrorMessage>>
    {
        /// <summary>
        /// These strings must match the names passed to GetByName in Handle exactly. A key added in
        /// one place but not the other is either never fetched or never read.
        /// </summary>
        private static readonly IEnumerable<string> SettingsNames = new List<string>()
        {
           "License__Defaults__ServerIp",
           "License__Defaults__ServerPort",
           "License__Defaults__CNPJ"
        };

        private readonly IAppSettingsRepository _settingsRepository;
        private readonly ILogger<GetLicenseServerSettingsHandler> _logger;

        public GetLicenseServerSettingsHandler
        (
            IAppSettingsRepository settingsRepository,
            ILogger<GetLicenseServerSettingsHandler> logger
        )
        {
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        public async Task<OneOf<LicenseServerSettingsResource, ErrorMessage>> Handle(GetLicenseServerSettingsQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de configurações do License Server dentro do Host: {0}{1}", Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
            IEnumerable<AppSettings> result = await _settingsRepository.GetManyByNameAsync(SettingsNames, ApplicationName.Agent, cancellationToken);
            return new LicenseServerSettingsResource()
            {
                HostName = result.GetByName<string>("License__Defaults__ServerIp"),
                FederalId = result.GetByName<string>("License__Defaults__CNPJ"),
                Port = (int)result.GetByName<long>("License__Defaults__ServerPort")
            };
        }
    }
}
