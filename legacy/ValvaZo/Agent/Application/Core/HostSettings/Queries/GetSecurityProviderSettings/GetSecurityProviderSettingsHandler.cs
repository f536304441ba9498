/*
 * Answers the full security-provider-settings query by loading six named host settings in one
 * repository call and mapping each into a resource. Unlike the discoverable variant, it carries
 * the token-creation, JWKS and API base URL endpoints instead of a discovery endpoint.
 * SettingsNames and the string literals in Handle must stay in step, because a value is only
 * available if its name was requested. Nothing is cached; each request reads the repository again.
 */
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
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.Common.Extensions;
using ValvaZo.Agent.Domain.Core.Common.Repositories;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderSettings
{
    using ValvaZo.Agent.Domain.Core.Common;

    public class
        GetSecurityProviderSettingsHandler : IRequestHandler<GetSecurityProviderSettingsQuery,
            OneOf<SecurityProviderSettingsResource, ErrorMessage>>
    {
        /// <summary>
        /// Six keys requested together; a key read in Handle but missing here would not be among
        /// the loaded settings.
        /// </summary>
        private static readonly IEnumerable<string> SettingsNames = new[]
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
            ILogger<GetSecurityProviderSettingsHandler> logger
        )
        {
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        /// <summary>
        /// No try block: repository failures propagate to the caller, and the ErrorMessage side of
        /// the result is never returned by this method.
        /// </summary>
        public async Task<OneOf<SecurityProviderSettingsResource, ErrorMessage>> Handle(
            GetSecurityProviderSettingsQuery request,
            CancellationToken cancellationToken
        )
        {
            // Logs the request as indented JSON; the query record declares no properties, so
            // nothing sensitive is written.
            _logger.LogInformation(
                "Query de busca das configurações do provedor de segurança do Host : {0}{1}",
                NewLine, JsonConvert.SerializeObject(request, Formatting.Indented)
            );

            // Settings are scoped to ApplicationName.Host and fetched with the caller's
            // cancellation token.
            var settings =
                await _settingsRepository.GetManyByNameAsync(SettingsNames, ApplicationName.Host, cancellationToken);
            
            // Each property reads its own key, so order here does not matter; for example,
            // ApiBaseUrl comes from the "Security__0__ApiBaseUrl" entry.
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
}
