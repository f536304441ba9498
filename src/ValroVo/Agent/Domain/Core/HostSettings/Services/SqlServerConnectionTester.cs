/*
 * Supplies the SQL Server parts of the same connection test. It opens connections that don't
 * require encryption, reads names from InitialCatalog and DataSource, and switches to master. Its
 * T-SQL queries return 0/1 integer columns, which are read with GetInt32 and Convert.ToBoolean.
 * Readers pick columns by position, so each must match its query's SELECT order. Membership in
 * db_ddladmin, db_datareader or db_datawriter can stand in for the finer permission checks.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Data.SqlClient;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public class SqlServerConnectionTester : BaseDatabaseProviderConnectionTester, IDatabaseProviderConnectionTester
{
    public SqlServerConnectionTester(ILogger<SqlServerConnectionTester> logger) : base(logger)
    {
    }

    public override string DatabaseProvider => "SqlServer";

    protected override IDbConnection GetDbConnection(string connectionString)
    {
        // Encrypt is forced to Optional over whatever the given string set, so the connection
        // doesn't require encryption.
        var optionalEncryptConnectionString = new SqlConnectionStringBuilder(connectionString)
        {
            Encrypt = SqlConnectionEncryptOption.Optional
        }.ConnectionString;
        return new SqlConnection(optionalEncryptConnectionString);
    }

    protected override string GetDatabaseName(string connectionString) => new SqlConnectionStringBuilder(connectionString).InitialCatalog;
    protected override string GetServerName(string connectionString) => new SqlConnectionStringBuilder(connectionString).DataSource;

    protected override string GetConnectionStringWithDefaultDatabase(string connectionString)
    {
        var stringBuilder = new SqlConnectionStringBuilder(connectionString) // Evita permissions issues ao usar uma base de dados que não é criada por nós
        {
            InitialCatalog = "master"
        };
        // Only the catalog changes; the server, credentials and other options are kept.
        return stringBuilder.ConnectionString;
    }

    protected override IDbCommand GetAdminRolesCommand(IDbConnection conn, string currentDatabase)
    {
        var command = conn.CreateCommand();
        // The database name is bound as a parameter rather than joined into the SQL.
        command.Parameters.Add(new SqlParameter() { ParameterName = "databaseName", Value = currentDatabase });
        // Columns in order: db_owner membership in the connected database, access to the named
        // database (HAS_DBACCESS gives NULL for a missing one, mapped to 0), whether DB_ID finds
        // that database, and CREATE DATABASE permission in master.
        command.CommandText = @"
                SELECT
                    IS_MEMBER('db_owner') as [IS_OWNER],
                    (CASE WHEN HAS_DBACCESS(@databaseName) IS NULL THEN 0 ELSE HAS_DBACCESS(@databaseName) END) as [HAS_DATABASE_ACCESS],  
                    (CASE WHEN DB_ID(@databaseName) IS NOT NULL THEN 1 ELSE 0 END) as [CURRENT_DATABASE_EXISTS],
                    HAS_PERMS_BY_NAME('master', 'DATABASE', 'CREATE DATABASE') as [CAN_CREATE_DATABASES]";
        return command;
    }

    protected override DatabaseProviderTestConnectionInfo? GetConnectionReportFromSuperUser(IDataReader reader)
    {
        // Column 0 is db_owner membership. A member is reported as able to do everything; anyone
        // else gets null.
        var isSuperUser = Convert.ToBoolean(reader.GetInt32(0));
        if (!isSuperUser)
        {
            return null;
        }
        return new()
        {
            CanAlterTables = DatabaseProviderTestConnectionInfoStatus.Success,
            CanCreateTables = DatabaseProviderTestConnectionInfoStatus.Success,
            CanDropTables = DatabaseProviderTestConnectionInfoStatus.Success,
            CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Success,
            DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Success
        };
    }

    protected override DatabaseProviderTestConnectionInfo? GetConnectionReportFromDatabaseRoles(IDataReader reader)
    {
        var hasDatabaseAccess = Convert.ToBoolean(reader.GetInt32(1));
        var databaseExists = Convert.ToBoolean(reader.GetInt32(2));
        var canCreateDatabase = Convert.ToBoolean(reader.GetInt32(3));

        // Same decision as the PostgreSQL tester. An existing but inaccessible database gives a
        // two-field report, a missing but creatable one gives all Warnings, and any other case
        // gives null.
        if (databaseExists && !hasDatabaseAccess)
        {
            return new()
            {
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Success,
                DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Success,
            };
        }
        if (databaseExists || !canCreateDatabase)
        {
            return null;
        }
        return new()
        {
            CanAlterTables = DatabaseProviderTestConnectionInfoStatus.Warning,
            CanCreateTables = DatabaseProviderTestConnectionInfoStatus.Warning,
            CanDropTables = DatabaseProviderTestConnectionInfoStatus.Warning,
            CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Success,
            DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Warning
        };
    }

    protected override DatabaseProviderTestConnectionInfo? GetTestConnectionInfo(IDataReader reader)
    {
        // Ordinals follow the roles SELECT: columns 0 to 4 are the permission checks, and 5 to 7
        // are db_datareader, db_datawriter and db_ddladmin membership.
        var currentDatabaseExists = Convert.ToBoolean(reader.GetInt32(0));
        var canCreateDatabase = Convert.ToBoolean(reader.GetInt32(1));
        var canCreateTables = Convert.ToBoolean(reader.GetInt32(2));
        var canDropTables = Convert.ToBoolean(reader.GetInt32(3));
        var canAlterTables = Convert.ToBoolean(reader.GetInt32(4));
        var dbDataReader = Convert.ToBoolean(reader.GetInt32(5));
        var dbDataWriter = Convert.ToBoolean(reader.GetInt32(6));
        var dbDdlAdmin = Convert.ToBoolean(reader.GetInt32(7));

        // db_ddladmin counts as permission to create, drop and alter tables and to create
        // databases. db_datareader or db_datawriter counts as proof the database exists. Example:
        // canCreateTables 0 with db_ddladmin 1 gives a true table-creation input.
        return new()
        {
            CanAlterTables = GetCanAlterTableStatus(canAlterTables || dbDdlAdmin),
            CanCreateTables = GetCanCreateSqlServerTablesStatus(currentDatabaseExists || dbDataReader || dbDataWriter, canCreateTables || dbDdlAdmin),
            CanDropTables = GetCanDropTableStatus(canDropTables || dbDdlAdmin),
            CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Success,
            DatabaseExists = GetDatabaseExistenceStatus(currentDatabaseExists || dbDataReader || dbDataWriter, canCreateDatabase || dbDdlAdmin)
        };
    }

    protected override bool IsOwner(IDataReader reader) => Convert.ToBoolean(reader.GetInt32(0));

    protected override IDbCommand GetRolesCommand(IDbConnection conn)
    {
        var cmd = conn.CreateCommand();
        // & and | act bitwise on the 0/1 results. Creating tables needs CREATE TABLE in the
        // database plus ALTER on the default schema. Dropping needs CONTROL on
        // __EFMigrationsHistory plus schema ALTER, or db_ddladmin membership. ISNULL maps the NULL
        // given for a missing history table to 0.
        cmd.CommandText = @"
                SELECT
                    (CASE WHEN DB_ID() IS NOT NULL THEN 1 ELSE 0 END) as [CURRENT_DATABASE_EXISTS], 
	                HAS_PERMS_BY_NAME('master', 'DATABASE', 'CREATE DATABASE') as [CAN_CREATE_DATABASES],
	                HAS_PERMS_BY_NAME(DB_NAME(), 'DATABASE', 'CREATE TABLE') & HAS_PERMS_BY_NAME(SCHEMA_NAME(), 'SCHEMA', 'ALTER') as [CAN_CREATE_TABLES],
                    ((ISNULL(HAS_PERMS_BY_NAME(SCHEMA_NAME() + '.__EFMigrationsHistory' ,'OBJECT', 'control'), 0) & HAS_PERMS_BY_NAME(SCHEMA_NAME(), 'SCHEMA', 'ALTER')) | IS_MEMBER('db_ddladmin')) as [CAN_DROP_TABLES],
	                HAS_PERMS_BY_NAME(SCHEMA_NAME(), 'SCHEMA', 'ALTER') as [CAN_ALTER_TABLES],
                    IS_MEMBER('db_datareader') as [IS_DB_DATAREADER],
                    IS_MEMBER('db_datawriter') as [IS_DB_DATAWRITER],
                    IS_MEMBER('db_ddladmin') as [IS_DB_DDLADMIN]
        ";
        return cmd;
    }

    protected override IDbCommand GetIsOwnerCommand(IDbConnection conn)
    {
        var cmd = conn.CreateCommand();
        cmd.CommandText = @"
            SELECT IS_MEMBER('db_owner') as [IS_OWNER]
        ";
        return cmd;
    }

    private static DatabaseProviderTestConnectionInfoStatus GetCanCreateSqlServerTablesStatus(bool currentDatabaseExists, bool canCreateTables)
    {
        // Both true gives Success, both false gives Warning, and exactly one true gives Fail. For
        // example, an existing database without table rights is Fail, while a missing one without
        // them is Warning.
        return (currentDatabaseExists && canCreateTables) ?
            DatabaseProviderTestConnectionInfoStatus.Success :
            ((!currentDatabaseExists && !canCreateTables) ?
                DatabaseProviderTestConnectionInfoStatus.Warning :
                DatabaseProviderTestConnectionInfoStatus.Fail);
    }
}
