/*
 * Answers the discoverable-settings query by reading four fixed host settings from the settings
 * repository in one call and copying each into a resource. The names listed in SettingsNames are
 * the ones fetched, and Handle reads each of them back by the same string. A name added to the
 * resource must also be added to that list, or it is never fetched. The handler keeps no state
 * between calls except the injected repository and logger.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderSettings
{
    using MediatR;
    using ValvaZo.Agent.Application.Core.Common;
    using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
    using ValvaZo.Agent.CrossCutting.Core;
    using ValvaZo.UpdateManager.ClientApi.Entities;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Refit;
    using System.Threading;
    using System.Threading.Tasks;
    using static System.Environment;
    using OneOf;
    using ValvaZo.Agent.Application.Core.Common.Dtos;
    using ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableSettings;
    using ValvaZo.Agent.Domain.Core.Common.ValueObjects;
    using ValvaZo.Agent.Domain.Core.Common.Extensions;
    using ValvaZo.Agent.Domain.Core.Common.Repositories;

    public class
        GetSecurityProviderDiscoverableSettingsHandler : IRequestHandler<GetSecurityProviderDiscoverableSettingsQuery,
            OneOf<SecurityProviderDiscoverableSettingsResource, ErrorMessage>>
    {
        /// <summary>
        /// Keys fetched from the repository; each must match a literal used in Handle when building
        /// the resource.
        /// </summary>
        private static readonly IEnumerable<string> SettingsNames = new[]
        {
            "Security__0__Issuer",
            "Security__0__DiscoveryEndpoint",
            "Security__0__AdminUsername",
            "Security__0__DisplayName"
        };

        private readonly IAppSettingsRepository _settingsRepository;
        private readonly ILogger<GetSecurityProviderDiscoverableSettingsHandler> _logger;

        public GetSecurityProviderDiscoverableSettingsHandler(
            IAppSettingsRepository settingsRepository,
            ILogger<GetSecurityProviderDiscoverableSettingsHandler> logger
        )
        {
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        /// <summary>
        /// Every path that returns builds the resource; this method never produces the ErrorMessage
        /// branch. Exceptions from the repository are not caught and reach the caller.
        /// </summary>
        public async Task<OneOf<SecurityProviderDiscoverableSettingsResource, ErrorMessage>> Handle(
            GetSecurityProviderDiscoverableSettingsQuery request,
            CancellationToken cancellationToken
        )
        {
            // The query has no members, so the serialized request logged here is an empty JSON
            // object.
            _logger.LogInformation(
                "Query de busca das configurações do provedor de segurança do Host : {0}{1}",
                NewLine, JsonConvert.SerializeObject(request, Formatting.Indented)
            );

            // A single batched lookup scoped to the Host application, passing the caller's
            // cancellation token through.
            var settings =
                await _settingsRepository.GetManyByNameAsync(SettingsNames, ApplicationName.Host, cancellationToken);

            // The order of assignments differs from SettingsNames, which is harmless because each
            // value is looked up by its name.
            return new SecurityProviderDiscoverableSettingsResource
            {
                Issuer = settings.GetByName<string>("Security__0__Issuer"),
                AdminUsername = settings.GetByName<string>("Security__0__AdminUsername"),
                DiscoveryEndpoint = settings.GetByName<string>("Security__0__DiscoveryEndpoint"),
                DisplayName = settings.GetByName<string>("Security__0__DisplayName")
            };
        }
    }
}
