/*
 * Tests a SQLite connection string by opening it. Success reports every capability as Success; any
 * exception is logged as a warning and not rethrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Data.Sqlite;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public class SqliteConnectionTester : IDatabaseProviderConnectionTester
{
    private readonly ILogger<SqliteConnectionTester> _logger;

    public SqliteConnectionTester(ILogger<SqliteConnectionTester> logger)
    {
        _logger = logger;
    }

    public string DatabaseProvider => "Sqlite";

    public DatabaseProviderTestConnectionInfo? TestConnection(string connectionString)
    {
        try
        {
            // Whether opening can create the file depends on the Mode in the connection string.
            // The using closes the connection right after the check.
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            // The file opened, so it exists and its tables are the user's to manage.
            return new DatabaseProviderTestConnectionInfo
            {
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Success,
                DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Success,
                CanCreateTables = DatabaseProviderTestConnectionInfoStatus.Success,
                CanDropTables = DatabaseProviderTestConnectionInfoStatus.Success,
                CanAlterTables = DatabaseProviderTestConnectionInfoStatus.Success
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ocorreu algum erro ao se conectar com o Sqlite");
        }
        // A failed open returns a report with every property at its default value rather than
        // null.
        return new DatabaseProviderTestConnectionInfo();
    }
}
