/*
 * Answers the host-port query by loading the Agent's ASPNETCORE_URLS setting and passing the
 * result to the GetHostPort extension, which yields a nullable port. When no port comes back, the
 * handler substitutes a fixed default, so it never returns the ErrorMessage branch.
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
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.HostSettings.Extensions;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetHostPortSettings
{
    public class GetHostPortSettingsHandler : IRequestHandler<GetHostPortSettingsQuery, OneOf<int, ErrorMessage>>
    {
        /// <summary>
        /// This is the only key fetched. GetManyByNameAsync takes a list of names, so GetHostPort
        /// receives a collection even for this one name.
        /// </summary>
        private static readonly IEnumerable<string> SettingsNames = new List<string>()
        {
           "ASPNETCORE_URLS",
        };

        private readonly IAppSettingsRepository _settingsRepository;
        private readonly ILogger<GetHostPortSettingsHandler> _logger;

        public GetHostPortSettingsHandler
        (
            IAppSettingsRepository settingsRepository,
            ILogger<GetHostPortSettingsHandler> logger
        )
        {
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        public async Task<OneOf<int, ErrorMessage>> Handle(GetHostPortSettingsQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca da porta do Host: {0}{1}", Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
            IEnumerable<AppSettings> results = await _settingsRepository.GetManyByNameAsync(SettingsNames, ApplicationName.Agent, cancellationToken);
            var port = results.GetHostPort();
            // A null result from GetHostPort falls back to 7017. Either int converts implicitly to
            // the OneOf return type.
            return port.HasValue ? port.Value : 7017;
        }
    }
}
