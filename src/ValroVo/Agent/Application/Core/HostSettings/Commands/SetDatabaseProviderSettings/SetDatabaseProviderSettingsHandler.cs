/*
 * Stores the host's database choice as two application settings after checking it. The request
 * data is mapped to a Database, and a blank SQLite connection string is replaced by a default file
 * path. The result is then checked against five provider specifications, and only a valid instance
 * is saved. Validation errors come back as the error branch, and nothing is written in that case.
 */
using Mapster;
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Domain.Core;
using ValvaZo.Agent.Domain.Core.HostSettings.Specifications;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.Specifications;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetDatabaseProviderSettings;

public class
    SetDatabaseProviderSettingsHandler : IRequestHandler<SetDatabaseProviderSettingsCommand,
        OneOf<bool, ErrorMessage>>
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

    public async Task<OneOf<bool, ErrorMessage>> Handle(SetDatabaseProviderSettingsCommand request,
        CancellationToken cancellationToken)
    {
        // Only the provider is logged; the connection string is left out of the log entry.
        _logger.LogInformation(
            "Comando de configurar o banco de dados do Host recebido: {@Request}",
            new { request.Data.Provider });

        var databaseInstance = request.Data.Adapt<Database>();

        // This runs before validation, so the filled-in default path is what the SQLite
        // specification checks.
        if (IsSqliteWithEmptyConnectionString(request))
        {
            databaseInstance.ConnectionString = "Data Source=" + AgentInstance.GetPath("db", "ValvaZo.sqlite");
        }

        var validationResult = Validate(databaseInstance);

        if (!validationResult.IsValid)
            return validationResult.Errors;

        await SaveAsync(databaseInstance, cancellationToken);

        return true;
    }

    private IValidationResult Validate(Database instance)
    {
        // Each specification is registered with its own error code, so a failure can be traced to
        // the rule it broke.
        return _validatorFactory.New<Database>("set-database-settings")
            .AddSpecification(new DatabaseProviderShouldBeOneValid(),
                "set-database-settings.provider-should-be-one-valid")
            .AddSpecification(new DatabaseSqlServerConnectionStringShouldBeValid(),
                "set-database-settings.database-sql-server-connection-string-should-be-valid")
            .AddSpecification(new DatabaseSqLiteConnectionStringShouldBeValid(),
                "set-database-settings.database-sq-lite-connection-string-should-be-valid")
            .AddSpecification(new DatabasePostgreSqlConnectionStringShouldBeValid(),
                "set-database-settings.database-postgre-sql-connection-string-should-be-valid")
            .AddSpecification(new DatabaseOracleConnectionStringShouldBeValid(),
                "set-database-settings.database-oracle-sql-connection-string-should-be-valid")
            .Validate(instance);
    }

    private async Task SaveAsync(Database settings, CancellationToken cancellationToken)
    {
        // Two keys are written: DefaultConnectionString holds the provider name, and
        // ConnectionStrings__ plus that name holds the connection string, so provider Sqlite
        // writes ConnectionStrings__Sqlite. The key uses the provider text as sent, so Sqlite and
        // sqlite give different keys.
        await _settingsRepository.SetAsync(
            key: "DefaultConnectionString",
            value: settings.Provider,
            ApplicationName.Host,
            cancellationToken: cancellationToken);

        await _settingsRepository.SetAsync(
            key: "ConnectionStrings__" + settings.Provider,
            value: settings.ConnectionString,
            ApplicationName.Host,
            cancellationToken: cancellationToken);
    }

    private static bool IsSqliteWithEmptyConnectionString(SetDatabaseProviderSettingsCommand request)
    {
        // Null Data or a null Provider yields false. The provider match ignores case, and a null,
        // empty or whitespace connection string counts as blank.
        return request.Data?.Provider != null &&
               request.Data.Provider.Equals("Sqlite", StringComparison.InvariantCultureIgnoreCase) &&
               string.IsNullOrWhiteSpace(request.Data.ConnectionString);
    }
}
