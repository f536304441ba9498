/*
 * Handles a command that sets the host's database provider and connection string. The incoming
 * resource is mapped to a Database value. A default SQLite file path is filled in when SQLite is
 * chosen without a connection string. The result is then checked against four specifications. Only
 * if all pass are two host settings written: one naming the provider and one holding that
 * provider's connection string. The result is true on success, or the validation error details.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mapster;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.Domain.Core;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.HostSettings.Specifications;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValvaZo.Agent.Application.Core.HostSettings.Commands.SetDatabaseProviderSettings;

public record SetDatabaseProviderSettingsCommand(DatabaseProviderSettingsResource Data) : IRequest<OneOf<bool, ErrorMessage>>;

public class SetDatabaseProviderSettingsHandler : IRequestHandler<SetDatabaseProviderSettingsCommand, OneOf<bool, ErrorMessage>>
{
    private readonly IValidatorFactory _validatorFactory;
    private readonly IAppSettingsRepository _settingsRepository;
    private readonly ILogger<SetDatabaseProviderSettingsHandler> _logger;

    public SetDatabaseProviderSettingsHandler(IValidatorFactory validatorFactory, 
        IAppSettingsRepository settingsRepository, 
        ILogger<SetDatabaseProviderSettingsHandler> logger)
    {
        _validatorFactory = validatorFactory;
        _settingsRepository = settingsRepository;
        _logger = logger;
    }

    public async Task<OneOf<bool, ErrorMessage>> Handle(SetDatabaseProviderSettingsCommand request, CancellationToken cancellationToken)
    {
        // Only the provider is logged, so the connection string, which may hold credentials, stays
        // out of the log.
        _logger.LogInformation("Comando de configurar o banco de dados do Host recebido: {0}{1}", 
            Environment.NewLine, JsonConvert.SerializeObject(new { Provider = request.Data?.Provider }, Formatting.Indented));
        
        var settings = request.Data.Adapt<Database>();

        // For example, Provider "sqlite" with ConnectionString "  " gets "Data Source=" followed
        // by the path that AgentInstance.GetPath builds from "db" and "ValvaZo.sqlite".
        if (IsSqliteWithEmptyConnectionString(request))
        {
            settings.ConnectionString = "Data Source=" + AgentInstance.GetPath("db", "ValvaZo.sqlite");
        }

        // Validation runs after the default is filled in, so a blank SQLite connection string is
        // judged on the generated value.
        IValidationResult validationResult = Validate(settings);

        if (!validationResult.IsValid)
        {
            // A failed check returns before SaveAsync, so neither setting is written.
            return validationResult.Errors;
        }

        await SaveAsync(settings, cancellationToken);

        return true;
    }

    private IValidationResult Validate(Database instance)
    {
        // All four specifications run on every call, so any failure appears as one detail under
        // the "set-database-settings" code.
        return _validatorFactory
            .New<Database>("set-database-settings")
            .AddSpecification(new DatabaseProviderShouldBeOneValid(), 
                "set-database-settings.provider-should-be-one-valid")
            .AddSpecification(new DatabaseSqlServerConnectionStringShouldBeValid(), 
                "set-database-settings.database-sql-server-connection-string-should-be-valid")
            .AddSpecification(new DatabaseSqLiteConnectionStringShouldBeValid(), 
                "set-database-settings.database-sq-lite-connection-string-should-be-valid")
            .AddSpecification(new DatabasePostgreSqlConnectionStringShouldBeValid(), 
                "set-database-settings.database-postrgre-sql-connection-string-should-be-valid")
            .Validate(instance);
    }

    private async Task SaveAsync(Database settings, CancellationToken cancellationToken)
    {
        // The provider name is stored under "DefaultConnectionString", and the connection string
        // goes under a key built from it: Provider "Sqlite" gives "ConnectionStrings__Sqlite". The
        // double underscore is the form .NET configuration reads as a section separator.
        await _settingsRepository.SetAsync("DefaultConnectionString", settings.Provider, ApplicationName.Host, cancellationToken);


        await _settingsRepository.SetAsync($"ConnectionStrings__{settings.Provider}", settings.ConnectionString, ApplicationName.Host, cancellationToken);
    }



    /// <summary>
    /// True only when the provider is non-null and equals "Sqlite" ignoring case, and the
    /// connection string is null, empty or whitespace; "SQLITE" with "" is true, while "Sqlite"
    /// with "Data Source=x" is false.
    /// </summary>
    private static bool IsSqliteWithEmptyConnectionString(SetDatabaseProviderSettingsCommand request)
    {
        return (request.Data?.Provider != null && 
                request.Data.Provider.Equals("Sqlite", StringComparison.InvariantCultureIgnoreCase)) 
               && string.IsNullOrWhiteSpace(request.Data?.ConnectionString);
    }
}
