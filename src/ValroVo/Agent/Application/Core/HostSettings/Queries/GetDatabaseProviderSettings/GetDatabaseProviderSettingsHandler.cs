/*
 * Reads the host's database configuration from the app settings repository in two steps. The
 * DefaultConnectionString setting names the provider, and ConnectionStrings__{provider} then holds
 * its connection string. Each missing or empty piece returns the partly filled resource instead of
 * an error. The connection string that comes back has its password blanked.
 */
using System.Data.Common;
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderSettings;

public class GetDatabaseProviderSettingsHandler : IRequestHandler<GetDatabaseProviderSettingsQuery, OneOf<DatabaseProviderSettingsResource, ErrorMessage>>
{
    private readonly IAppSettingsRepository _repository;
    private readonly ILogger<GetDatabaseProviderSettingsHandler> _logger;
    public GetDatabaseProviderSettingsHandler(IAppSettingsRepository repository, ILogger<GetDatabaseProviderSettingsHandler> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public async Task<OneOf<DatabaseProviderSettingsResource, ErrorMessage>> Handle(GetDatabaseProviderSettingsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca de configurações de banco de dados do Host recebida: {NewLine}{@Request}", Environment.NewLine, request);

        var resource = new DatabaseProviderSettingsResource();

        var appSettings = await _repository.GetByNameAsync("DefaultConnectionString", cancellationToken: cancellationToken);
        if (appSettings is null)
            return resource;

        // The provider name is the setting's value as text. The null-forgiving operator assumes
        // ToString does not return null.
        resource.Provider = appSettings.Value.ToString()!;
        if (string.IsNullOrEmpty(resource.Provider))
            return resource;

        // For example, a provider value of SqlServer looks up the setting
        // ConnectionStrings__SqlServer.
        appSettings = await _repository.GetByNameAsync($"ConnectionStrings__{resource.Provider}", cancellationToken: cancellationToken);
        if (appSettings is null)
            return resource;

        // Assigning an empty Password overwrites any stored password in the rebuilt string so the
        // secret is not handed back, and a semicolon is then appended to the result.
        var connectionString = new DbConnectionStringBuilder { ConnectionString = appSettings.Value.ToString(), ["Password"] = string.Empty }.ConnectionString + ";";
        
        // A with-expression copies the resource, so the caller gets a new record holding both the
        // provider and the sanitized connection string.
        return resource with { ConnectionString = connectionString };
    }
}
