/*
 * Reads the Agent's database settings from the app-settings repository in two dependent lookups
 * and returns them as a DatabaseProviderSettingsResource. The first lookup yields a provider name,
 * which is then built into the key of the second lookup for that provider's connection string. A
 * step that finds nothing leaves the matching field null instead of failing, so the handler
 * returns only the resource branch of the OneOf, and repository exceptions propagate to the
 * caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using System;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderSettings
{
    public class GetDatabaseProviderSettingsHandler : IRequestHandler<GetDatabaseProviderSettingsQuery, OneOf<DatabaseProviderSettingsResource, ErrorMessage>>
    {
        private readonly IAppSettingsRepository _repository;
        private readonly ILogger<GetDatabaseProviderSettingsHandler> _logger;

        public GetDatabaseProviderSettingsHandler
        (
            IAppSettingsRepository repository,
            ILogger<GetDatabaseProviderSettingsHandler> logger
        )
        {
            _repository = repository;
            _logger = logger;
        }

        public async Task<OneOf<DatabaseProviderSettingsResource, ErrorMessage>> Handle(GetDatabaseProviderSettingsQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de configurações de banco de dados do Host recebida: {0}{1}", Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
            var resource = new DatabaseProviderSettingsResource();
            var provider = await _repository.GetByNameAsync("DefaultConnectionString", ApplicationName.Agent, cancellationToken);
            // A missing DefaultConnectionString setting ends the query early, with both Provider
            // and ConnectionString null.
            if (provider is null) return resource;
            resource.Provider = provider.Value.ToString();
            if (!string.IsNullOrEmpty(resource.Provider))
            {
                // The key comes from the provider text: a provider value of X gives
                // ConnectionStrings__X. An empty provider skips this lookup and leaves
                // ConnectionString null.
                var connectionStringSetting = await _repository.GetByNameAsync($"ConnectionStrings__{resource.Provider}", ApplicationName.Agent, cancellationToken);
                resource.ConnectionString = connectionStringSetting?.Value?.ToString();
            }
            return resource;
        }
    }
}
