/*
 * Supplies the PostgreSQL parts of a connection test: opening a connection, reading the database
 * and host, switching to the postgres database, and catalog queries. Reader methods turn the query
 * rows into a DatabaseProviderTestConnectionInfo, picking columns by position, so each reader must
 * match the SELECT order of its query. The admin query takes any database name, including one that
 * doesn't exist yet. The roles and owner queries describe the database the connection is already
 * in.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Extensions.Logging;
using Npgsql;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public class PostgreSqlConnectionTester : BaseDatabaseProviderConnectionTester, IDatabaseProviderConnectionTester
{
    public PostgreSqlConnectionTester(ILogger<PostgreSqlConnectionTester> logger) : base(logger)
    {
    }

    public override string DatabaseProvider => "PostgreSQL";

    protected override IDbConnection GetDbConnection(string connectionString) => new NpgsqlConnection(connectionString);

    protected override string GetDatabaseName(string connectionString) => new NpgsqlConnectionStringBuilder(connectionString).Database;
    protected override string GetServerName(string connectionString) => new NpgsqlConnectionStringBuilder(connectionString).Host;

    protected override string GetConnectionStringWithDefaultDatabase(string connectionString)
    {
        var stringBuilder = new NpgsqlConnectionStringBuilder(connectionString) // Evita permissions issues ao usar uma base de dados que não é criada por nós
        {
            Database = "postgres"
        };
        // Host, user, password and every other setting are kept; only the target database changes.
        return stringBuilder.ConnectionString;
    }

    protected override IDbCommand GetAdminRolesCommand(IDbConnection conn, string currentDatabase)
    {
        var command = conn.CreateCommand();
        // The database name is bound as a parameter rather than written into the SQL text.
        command.Parameters.Add(new NpgsqlParameter() { ParameterName = "databaseName", Value = currentDatabase });
        // Returns four boolean columns in order: whether the current role is a superuser, whether
        // it has CONNECT and CREATE on the named database, whether that database exists (names
        // compared case-insensitively), and whether the role may create databases. The privilege
        // check runs only when the database exists, because has_database_privilege raises an error
        // for an unknown name.
        command.CommandText = @"
                SELECT
                    (SELECT 
                        (CASE WHEN r.rolsuper THEN true ELSE false END)
                    FROM pg_catalog.pg_roles r
                    WHERE r.rolname = CURRENT_USER
                    ORDER BY 1) as IS_OWNER,
                    (case when EXISTS (
                        SELECT datname FROM pg_catalog.pg_database WHERE lower(datname) = lower(@databaseName)
                    ) then has_database_privilege(CURRENT_USER, @databaseName, 'CONNECT, CREATE') else false end) 
                    as HAS_DATABASE_ACCESS, 
                    EXISTS (
                        SELECT datname FROM pg_catalog.pg_database WHERE lower(datname) = lower(@databaseName)
                    ) as CURRENT_DATABASE_EXISTS, 
                    (SELECT 
                        (CASE WHEN r.rolcreatedb THEN true ELSE false END)
                    FROM pg_catalog.pg_roles r
                    WHERE r.rolname = CURRENT_USER
                    ORDER BY 1) as CAN_CREATE_DATABASES";
        return command;
    }

    protected override DatabaseProviderTestConnectionInfo? GetConnectionReportFromSuperUser(IDataReader reader)
    {
        // Column 0 is the superuser flag. A superuser is reported as able to do everything; any
        // other role gets null, so this step gives no report.
        var isSuperUser = reader.GetBoolean(0);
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
        var hasDatabaseAccess = reader.GetBoolean(1);
        var databaseExists = reader.GetBoolean(2);
        var canCreateDatabase = reader.GetBoolean(3);

        // Example: a database that exists but denies CONNECT and CREATE gives a report with only
        // CanOpenConnection and DatabaseExists set; the other fields keep their defaults.
        if (databaseExists && !hasDatabaseAccess)
        {
            return new()
            {
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Success,
                DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Success,
            };
        }
        // An existing database the role can use, or a missing one it can't create, gives null.
        // Only a missing database the role can create reaches the all-Warning report below.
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
        // Columns are read by ordinal: 0 for database existence, 1 for database creation, 3 for
        // creating tables, 4 for dropping tables and 2 for altering tables. Reordering the roles
        // SELECT changes what each status means.
        var databaseExists = reader.GetBoolean(0);
        var canCreateDatabase = reader.GetBoolean(1);
        var canCreateTables =  reader.GetBoolean(3);
        var canDropTables =  reader.GetBoolean(4);
        var canAlterTables =  reader.GetBoolean(2);

        return new()
        {
            CanAlterTables = GetCanAlterTableStatus(canAlterTables),
            CanCreateTables = GetCanCreatePostgresTablesStatus(canCreateTables),
            CanDropTables = GetCanDropTableStatus(canDropTables),
            CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Success,
            DatabaseExists = GetDatabaseExistenceStatus(databaseExists, canCreateDatabase)
        };
    }

    /// <summary>
    /// Reads column 0, which holds IS_OWNER in the owner query.
    /// </summary>
    protected override bool IsOwner(IDataReader reader) => reader.GetBoolean(0);
    protected override IDbCommand GetRolesCommand(IDbConnection conn)
    {
        var cmd = conn.CreateCommand();
        // Returns five columns. current_database() always names the connected database, so the
        // first is always true. The rest are the role's CREATEDB flag, whether
        // __EFMigrationsHistory exists in the current schema, CREATE rights on that schema, and
        // whether current_user owns that history table.
        cmd.CommandText = @"
                SELECT 
                    (CASE WHEN current_database() IS NOT NULL THEN true ELSE false END) as CURRENT_DATABASE_EXISTS,
         
                    (SELECT (CASE WHEN r.rolcreatedb THEN true ELSE false END)
                        FROM pg_catalog.pg_roles r
                        WHERE r.rolname = current_user 
                        ORDER BY 1) as CAN_CREATE_DATABASES,
         
                    (SELECT EXISTS (
                        SELECT table_name 
                        FROM information_schema.tables 
                        WHERE 
                            table_schema = current_schema AND 
                            table_name = '__EFMigrationsHistory'
                    )) as MIGRATION_TABLE_EXISTS,
         
                    has_schema_privilege(current_schema, 'CREATE') as CAN_CREATE_TABLES,
         
                    (SELECT EXISTS (
                        SELECT 1 
                        FROM pg_catalog.pg_tables 
                        WHERE schemaname = current_schema
                        AND tableowner = current_user
                        AND tablename = '__EFMigrationsHistory'
                    )) as USER_IS_OWNER_OF_TABLE
        ";
        return cmd;
    }

    protected override IDbCommand GetIsOwnerCommand(IDbConnection conn)
    {
        var cmd = conn.CreateCommand();
        // Compares the owner of the connected database, looked up from datdba, with current_user.
        cmd.CommandText = @"
            SELECT (SELECT (pg_catalog.pg_get_userbyid(d.datdba) = current_user) 
                    FROM pg_catalog.pg_database d
                    WHERE datname = current_database()) as IS_OWNER
        ";
        return cmd;
    }

    /// <summary>
    /// Gives only Success or Fail, never Warning, unlike the SQL Server tester's table check.
    /// </summary>
    private static DatabaseProviderTestConnectionInfoStatus GetCanCreatePostgresTablesStatus(bool canCreateTables) =>
        canCreateTables
            ? DatabaseProviderTestConnectionInfoStatus.Success
            : DatabaseProviderTestConnectionInfoStatus.Fail;
}
