/*
 * Checks what an Oracle login can do by opening the connection and running up to two privilege
 * queries, filling one report as it goes. Any exception, from parsing the string through to the
 * queries, is caught and logged. The report is then returned with whatever fields were set before
 * the failure. For example, a failed Open leaves every field at its default, while a query failing
 * after Open keeps CanOpenConnection and DatabaseExists at Success.
 */
using System;
using System.Data;
using Microsoft.Extensions.Logging;
using Oracle.ManagedDataAccess.Client;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public class OracleConnectionTester : IDatabaseProviderConnectionTester
{
    private readonly ILogger<OracleConnectionTester> _logger;

    public OracleConnectionTester(ILogger<OracleConnectionTester> logger)
    {
        _logger = logger;
    }

    public string DatabaseProvider => "Oracle";

    public ValueObjects.DatabaseProviderTestConnectionInfo TestConnection(string connectionString)
    {
        ValueObjects.DatabaseProviderTestConnectionInfo result = new();

        try
        {
            using OracleConnection conn = new(connectionString);

            result.CanOpenConnection = CanOpenConnection(conn);
            // Reaching this line means Open succeeded. No separate existence check is made; the
            // opened connection is taken as proof.
            result.DatabaseExists = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success;

            // IsAdmin has already written its status into the three table fields, so a DBA login
            // returns here with all of them at Success.
            if (IsAdmin(conn, result)) return result;

            // For a login without DBA, the same three fields are overwritten with the single
            // result of the grant query.
            ValueObjects.DatabaseProviderTestConnectionInfoStatus hasGrants = HaveResourceGrant(conn);

            result.CanCreateTables = hasGrants;
            result.CanDropTables = hasGrants;
            result.CanAlterTables = hasGrants;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Erro ao testar conexão com o banco de dados Oracle");
        }

        return result;
    }

    private bool IsAdmin(IDbConnection conn, ValueObjects.DatabaseProviderTestConnectionInfo result)
    {
        // COUNT yields one row, so the status is Success only when the DBA role appears in
        // USER_ROLE_PRIVS.
        ValueObjects.DatabaseProviderTestConnectionInfoStatus status =
            CanDo(conn, "SELECT COUNT(1) FROM USER_ROLE_PRIVS WHERE GRANTED_ROLE = 'DBA'");

        result.CanCreateTables = status;
        result.CanAlterTables = status;
        result.CanDropTables = status;

        return status == ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success;
    }

    protected virtual ValueObjects.DatabaseProviderTestConnectionInfoStatus CanOpenConnection(IDbConnection conn)
    {
        // Never returns Fail: it either opens the connection or throws, and the throw is handled
        // by the catch in TestConnection.
        conn.Open();
        return ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success;
    }

    private ValueObjects.DatabaseProviderTestConnectionInfoStatus HaveResourceGrant(IDbConnection conn)
    {
        // Yields 1 when the session has both CREATE TABLE and CREATE SEQUENCE, or when the login
        // holds the RESOURCE role; either path is enough.
        return CanDo(conn, """
                           
                                       SELECT 
                                           CASE 
                                               WHEN (EXISTS (SELECT 1 FROM SESSION_PRIVS WHERE PRIVILEGE = 'CREATE TABLE')
                                                     AND EXISTS (SELECT 1 FROM SESSION_PRIVS WHERE PRIVILEGE = 'CREATE SEQUENCE'))
                                                    OR EXISTS (SELECT 1 FROM USER_ROLE_PRIVS WHERE GRANTED_ROLE = 'RESOURCE')
                                               THEN 1 
                                               ELSE 0 
                                           END AS HasRequiredPrivileges
                                       FROM dual
                           """);
    }

    protected virtual ValueObjects.DatabaseProviderTestConnectionInfoStatus CanDo(IDbConnection conn, string sql)
    {
        _logger.LogDebug("Executando a consulta: {Sql}", [sql]);
        using IDbCommand checkGrantCommand = conn.CreateCommand();
        checkGrantCommand.CommandText = sql;
        using IDataReader checkSystemPrivilegesReader = checkGrantCommand.ExecuteReader();
        // Reads only the first column of the first row as an integer. Any non-zero value, such as
        // a count of 2, converts to true and gives Success, while zero gives Fail.
        if (checkSystemPrivilegesReader.Read())
            return Convert.ToBoolean(checkSystemPrivilegesReader.GetInt32(0)) ? ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success : ValueObjects.DatabaseProviderTestConnectionInfoStatus.Fail;
        return ValueObjects.DatabaseProviderTestConnectionInfoStatus.Fail;
    }
}
