/*
 * Answers a MediatR query that probes a SQL Server, PostgreSQL or SQLite connection string and
 * returns a DatabaseProviderTestConnectionInfo describing whether a connection opens, whether the
 * database exists, and whether tables can be created, altered and dropped. For SQL Server and
 * PostgreSQL, one connection is first opened against the server's default database ("master" or
 * "postgres"), and a parameterized admin query settles the superuser, existing-but-inaccessible
 * and creatable cases. Only when that stage yields null does the same open connection switch to
 * the database named in the connection string and run a second query about the current schema and
 * the "__EFMigrationsHistory" table. Failures to open, switch or query inside those stages are
 * caught and turned into partial reports. SQLite is judged only by whether its connection opens,
 * and Handle only ever produces the report side of the OneOf.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Npgsql;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderIsAvailable
{
    /// <summary>
    /// Holds no state beyond the logger. Every probing helper is static and protected, receives the
    /// connection, command or reader it works on as an argument, and builds a new report object
    /// instead of mutating a shared one.
    /// </summary>
    public class GetDatabaseProviderIsAvailableHandler : IRequestHandler<GetDatabaseProviderIsAvailableQuery,
        OneOf<DatabaseProviderTestConnectionInfo, ErrorMessage>>
    {
        private readonly ILogger<GetDatabaseProviderIsAvailableHandler> _logger;

        public GetDatabaseProviderIsAvailableHandler(ILogger<GetDatabaseProviderIsAvailableHandler> logger)
        {
            _logger = logger;
        }

        public async Task<OneOf<DatabaseProviderTestConnectionInfo, ErrorMessage>> Handle(
            GetDatabaseProviderIsAvailableQuery request,
            CancellationToken cancellationToken)
        {
            // Only the provider name is serialized into the log, as indented JSON after a newline.
            // The connection string is never passed to the logger.
            _logger.LogInformation("Query de verificação se provedor de banco de dados esta online: {0}{1}",
                Environment.NewLine,
                JsonConvert.SerializeObject(new { request.Provider }, Formatting.Indented));

            // Matching is exact and case-sensitive, so a value such as "sqlite" or "Postgres"
            // falls to the discard arm and gets a report with no status set. Each branch runs
            // synchronously, and its report converts implicitly to the first case of the OneOf.
            return request.Provider switch
            {
                "SqlServer" => GetSqlServerConnectionReport(request.ConnectionString),
                "PostgreSQL" => GetPostgreSqlConnectionReport(request.ConnectionString),
                "SqLite" => GetSqLiteConnectionReport(request.ConnectionString),
                _ => new DatabaseProviderTestConnectionInfo()
            };
        }

        /// <summary>
        /// Opens conn against master rather than the target database, so the admin query can run
        /// whether or not the target exists. A failed open gives an empty report, and a failed
        /// query gives a report with only CanOpenConnection Ok. Null comes back only when the admin
        /// rows cannot decide, and in that case conn is left open for the second stage.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? ConnectToDefaultDbAndCheckSqlServerAdminRoles(
            IDbConnection conn,
            string connectionString)
        {
            // Parsed from the caller's string before the connection is pointed at master, and
            // later bound as @databaseName. This call sits outside the try, so a malformed
            // connection string throws from here up to Handle instead of becoming a report.
            string currentDatabase = GetSqlServerDatabaseName(connectionString);
            try
            {
                conn.ConnectionString = GetSqlServerConnectionStringWithDefaultDatabase(connectionString);
                conn.Open();
            }
            catch
            {
                return new DatabaseProviderTestConnectionInfo();
            }

            try
            {
                return GetSqlServerConnectionReportFromAdminRoles(GetSqlServerAdminRolesCommand(conn, currentDatabase));
            }
            catch
            {
                return new DatabaseProviderTestConnectionInfo { CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok };
            }
        }

        /// <summary>
        /// Precondition: conn is already open on master, as left by
        /// ConnectToDefaultDbAndCheckSqlServerAdminRoles. ChangeDatabase then moves it to the
        /// Initial Catalog. If the switch fails, for example because the database is missing or
        /// refuses this login, the result is an empty report. If the roles query fails, only
        /// CanOpenConnection is Ok. No path here returns null.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? ChangeDatabaseToInformedAndCheckSqlServerRoles(
            IDbConnection conn,
            string connectionString)
        {
            try
            {
                string databaseName = GetSqlServerDatabaseName(connectionString);
                conn.ChangeDatabase(databaseName);
            }
            catch
            {
                return new DatabaseProviderTestConnectionInfo();
            }

            try
            {
                return GetSqlServerConnectionReportFromRoles(conn);
            }
            catch
            {
                return new DatabaseProviderTestConnectionInfo { CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok };
            }
        }

        /// <summary>
        /// Two-stage decision. Example: a non-owner login whose target database exists and whose
        /// HAS_DBACCESS is 1 gets null from the admin stage, so the connection switches to the
        /// target and the per-table query decides the statuses.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo GetConnectionReportFromSqlServer(
            IDbConnection conn,
            string connectionString)
        {
            DatabaseProviderTestConnectionInfo? adminRolesReport =
                ConnectToDefaultDbAndCheckSqlServerAdminRoles(conn, connectionString);
            
            if (adminRolesReport != null)
                return adminRolesReport;

            // The null-forgiving operator relies on ChangeDatabaseToInformedAndCheckSqlServerRoles
            // returning a report on every path, which the shown code does.
            return ChangeDatabaseToInformedAndCheckSqlServerRoles(conn, connectionString)!;
        }

        protected static string GetSqlServerDatabaseName(string connectionString)
        {
            var sqlServerConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            return sqlServerConnectionStringBuilder.InitialCatalog;
        }

        /// <summary>
        /// Keeps every other setting from the caller's string, such as server, credentials and
        /// options, and replaces only the database with master.
        /// </summary>
        protected static string GetSqlServerConnectionStringWithDefaultDatabase(string connectionString)
        {
            var sqlConnectionStringDbBuilder = new SqlConnectionStringBuilder(connectionString)
            {
                InitialCatalog = "master"
            };
            return sqlConnectionStringDbBuilder.ConnectionString;
        }

        protected static IDbCommand GetSqlServerAdminRolesCommand(
            IDbConnection conn,
            string currentDatabase)
        {
            IDbCommand command = conn.CreateCommand();
            // Because this is a SqlParameter, conn must be a SqlConnection. The single parameter
            // serves all three @databaseName placeholders in the text below.
            command.Parameters.Add(new SqlParameter { ParameterName = "databaseName", Value = currentDatabase });
            // Columns are read by index: 0 is IS_OWNER, 1 is HAS_DATABASE_ACCESS, 2 is
            // CURRENT_DATABASE_EXISTS and 3 is CAN_CREATE_DATABASES. IS_MEMBER('db_owner') is
            // evaluated in master, where the connection sits. A NULL from HAS_DBACCESS is folded
            // to 0 by the CASE.
            command.CommandText = @"
                SELECT
                    IS_MEMBER('db_owner') as [IS_OWNER],
                    (CASE WHEN HAS_DBACCESS(@databaseName) IS NULL THEN 0 ELSE HAS_DBACCESS(@databaseName) END) as [HAS_DATABASE_ACCESS],  
                    (CASE WHEN DB_ID(@databaseName) IS NOT NULL THEN 1 ELSE 0 END) as [CURRENT_DATABASE_EXISTS],
                    HAS_PERMS_BY_NAME('master', 'DATABASE', 'CREATE DATABASE') as [CAN_CREATE_DATABASES]";
            return command;
        }

        /// <summary>
        /// Convert.ToBoolean treats any nonzero int as true. A NULL in column 0 makes GetInt32
        /// throw, and the catch in ConnectToDefaultDbAndCheckSqlServerAdminRoles turns that into a
        /// report with only CanOpenConnection Ok. Returning null means "not an owner", so the
        /// database-level checks run next.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? GetSqlServerConnectionReportFromSuperUser(IDataReader reader)
        {
            bool superUser = Convert.ToBoolean(reader.GetInt32(0));
            if (superUser == false)
                return null;
            return new DatabaseProviderTestConnectionInfo
            {
                CanAlterTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                CanCreateTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                CanDropTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Ok
            };
        }
        /// <summary>
        /// Decision table on columns 1 to 3. When the database exists but access is 0, the report
        /// has Open and Exists Ok and leaves the table statuses unset. When the database is missing
        /// but can be created, every status is CanBeCreated except Open, which is Ok.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? GetSqlServerConnectionReportFromDatabaseRoles(IDataReader reader)
        {
            bool hasDatabaseAccess = Convert.ToBoolean(reader.GetInt32(1));
            bool databaseExists = Convert.ToBoolean(reader.GetInt32(2));
            bool canCreateDatabases = Convert.ToBoolean(reader.GetInt32(3));
            if (databaseExists && !hasDatabaseAccess)
            {
                return new DatabaseProviderTestConnectionInfo
                {
                    CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                    DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Ok,
                };
            }

            // Null covers two cases: a database that exists with access, and a missing database
            // without the create right. In the second case the later ChangeDatabase fails, so the
            // final report is empty.
            if (databaseExists || !canCreateDatabases)
                return null;

            return new DatabaseProviderTestConnectionInfo
            {
                CanAlterTables = DatabaseProviderTestConnectionInfoStatus.CanBeCreated,
                CanCreateTables = DatabaseProviderTestConnectionInfoStatus.CanBeCreated,
                CanDropTables = DatabaseProviderTestConnectionInfoStatus.CanBeCreated,
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                DatabaseExists = DatabaseProviderTestConnectionInfoStatus.CanBeCreated
            };
        }

        /// <summary>
        /// The using disposes the reader before the report is returned. An empty result set yields
        /// only CanOpenConnection Ok. The superuser check goes first because a full Ok report
        /// overrides the database-level columns.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? GetSqlServerConnectionReportFromAdminRoles(IDbCommand command)
        {
            using IDataReader reader = command.ExecuteReader();
            if (reader.Read() == false)
            {
                return new DatabaseProviderTestConnectionInfo
                {
                    CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok
                };
            }

            var superUserRoles = GetSqlServerConnectionReportFromSuperUser(reader);
            if (superUserRoles != null) return superUserRoles;
            return GetSqlServerConnectionReportFromDatabaseRoles(reader);
        }

        /// <summary>
        /// Runs after ChangeDatabase, so DB_ID(), DB_NAME() and SCHEMA_NAME() with no arguments
        /// refer to the target database and the caller's default schema there.
        /// </summary>
        protected static IDbCommand GetSqlServerRolesCommand(IDbConnection conn)
        {
            IDbCommand command = conn.CreateCommand();
            // The columns are read by index 0 to 5 in this order. HAS_PERMS_BY_NAME returns 1 or
            // 0, so "&" and "|" act as a logical AND and OR. For example, 1 & 0 = 0, and (0) |
            // IS_MEMBER('db_ddlAdmin') = 1 for a ddl admin. The permission checks on
            // "__EFMigrationsHistory" are NULL when that table is absent, so ISNULL folds them to
            // 0; the status helpers below treat the absent case separately.
            command.CommandText = @"
                SELECT
                    (CASE WHEN DB_ID() IS NOT NULL THEN 1 ELSE 0 END) as [CURRENT_DATABASE_EXISTS], 
	                HAS_PERMS_BY_NAME('master', 'DATABASE', 'CREATE DATABASE') as [CAN_CREATE_DATABASES],
	                (CASE WHEN OBJECT_ID(N'' + DB_NAME() + '.' + SCHEMA_NAME() + '.__EFMigrationsHistory', N'U') IS NOT NULL THEN 1 ELSE 0 END) as [MIGRATION_TABLE_EXISTS],
	                HAS_PERMS_BY_NAME(DB_NAME(), 'DATABASE', 'CREATE TABLE') &
	                HAS_PERMS_BY_NAME(SCHEMA_NAME(), 'SCHEMA', 'ALTER') as [CAN_CREATE_TABLES],
                    ((ISNULL(HAS_PERMS_BY_NAME(SCHEMA_NAME() + '.__EFMigrationsHistory' ,'OBJECT', 'control'), 0) &
	                HAS_PERMS_BY_NAME(SCHEMA_NAME(), 'SCHEMA', 'ALTER')) |
					IS_MEMBER('db_ddlAdmin')) as [CAN_DROP_TABLES],
	                ISNULL(HAS_PERMS_BY_NAME(SCHEMA_NAME() + '.__EFMigrationsHistory', 'OBJECT', 'ALTER'), 0) &
	                HAS_PERMS_BY_NAME(SCHEMA_NAME(), 'SCHEMA', 'ALTER') as [CAN_ALTER_TABLES]";
            return command;
        }

        /// <summary>
        /// Builds the report from the first row only. If no row comes back, only CanOpenConnection
        /// is Ok. The reader is disposed here, before the connection is disposed in
        /// GetSqlServerConnectionReport.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo GetSqlServerConnectionReportFromRoles(IDbConnection conn)
        {
            using IDataReader reader = GetSqlServerRolesCommand(conn)
                .ExecuteReader();
            if (reader.Read())
            {
                return GetSqlServerTestConnectionInfo(reader);
            }

            return new DatabaseProviderTestConnectionInfo()
            {
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok
            };
        }
        /// <summary>
        /// Maps the six columns through the shared status helpers. Example: the database exists,
        /// column 3 is 1, and the migrations table is absent with columns 4 and 5 at 0. That gives
        /// Exists Ok, Create Ok, Alter CanBeCreated and Drop CanBeCreated.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo GetSqlServerTestConnectionInfo(IDataReader reader)
        {
            bool currentDatabaseExists = Convert.ToBoolean(reader.GetInt32(0));
            bool canCreateDatabases = Convert.ToBoolean(reader.GetInt32(1));
            bool migrationTableExists = Convert.ToBoolean(reader.GetInt32(2));
            bool canCreateTables = Convert.ToBoolean(reader.GetInt32(3));
            bool canDropTable = Convert.ToBoolean(reader.GetInt32(4));
            bool canAlterTable = Convert.ToBoolean(reader.GetInt32(5));
            return new DatabaseProviderTestConnectionInfo
            {
                CanAlterTables = GetCanAlterTableStatus(migrationTableExists, canAlterTable),
                CanCreateTables = GetCanCreateSqlServerTablesStatus(currentDatabaseExists, canCreateTables),
                CanDropTables = GetCanDropTableStatus(migrationTableExists, canDropTable),
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                DatabaseExists = GetDatabaseExistenceStatus(currentDatabaseExists, canCreateDatabases)
            };
        }

        /// <summary>
        /// Same flow as the SQL Server version, but it opens against the "postgres" database and
        /// binds an NpgsqlParameter. A null result leaves conn open for
        /// ChangeDatabaseToInformedAndCheckPostgreSqlRoles.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? ConnectToDefaultDbAndCheckPostgreSqlAdminRoles(
            IDbConnection conn,
            string connectionString)
        {
            // Read from the caller's string before the connection string is replaced. Like its SQL
            // Server counterpart, it sits outside the try, so a parse error propagates to Handle.
            string currentDatabase = GetPostgreSqlDatabaseName(connectionString);
            try
            {
                conn.ConnectionString = GetPostgreSqlConnectionStringWithDefaultDatabase(connectionString);
                conn.Open();
            }
            catch
            {
                return new DatabaseProviderTestConnectionInfo();
            }

            try
            {
                return GetPostgreSqlConnectionReportFromAdminRoles(GetPostgreSqlAdminRolesCommand(conn, currentDatabase));
            }
            catch
            {
                return new DatabaseProviderTestConnectionInfo() { CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok };
            }
        }

        /// <summary>
        /// Expects conn to be open on "postgres". Switching to the named database can fail, giving
        /// an empty report. A failed roles query leaves only CanOpenConnection Ok, and there is no
        /// null path.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? ChangeDatabaseToInformedAndCheckPostgreSqlRoles(
            IDbConnection conn,
            string connectionString)
        {
            try
            {
                string databaseName = GetPostgreSqlDatabaseName(connectionString);
                conn.ChangeDatabase(databaseName);
            }
            catch
            {
                return new DatabaseProviderTestConnectionInfo();
            }

            try
            {
                return GetPostgreSqlConnectionReportFromRoles(conn);
            }
            catch
            {
                return new DatabaseProviderTestConnectionInfo { CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok };
            }
        }

        protected static DatabaseProviderTestConnectionInfo GetConnectionReportFromPostgreSql(
            IDbConnection conn,
            string connectionString)
        {
            DatabaseProviderTestConnectionInfo? adminRolesReport =
                ConnectToDefaultDbAndCheckPostgreSqlAdminRoles(conn, connectionString);
            
            if (adminRolesReport != null)
                return adminRolesReport;

            // The null-forgiving operator holds because
            // ChangeDatabaseToInformedAndCheckPostgreSqlRoles returns a report on every path.
            return ChangeDatabaseToInformedAndCheckPostgreSqlRoles(conn, connectionString)!;
        }

        protected static string GetPostgreSqlDatabaseName(string connectionString)
        {
            var npgsqlConnectionStringBuilder = new NpgsqlConnectionStringBuilder(connectionString);
            return npgsqlConnectionStringBuilder.Database;
        }

        /// <summary>
        /// Only the database key is replaced with "postgres". Host, credentials and other options
        /// come from the caller's string unchanged.
        /// </summary>
        protected static string GetPostgreSqlConnectionStringWithDefaultDatabase(string connectionString)
        {
            var npgsqlConnectionStringBuilder = new NpgsqlConnectionStringBuilder(connectionString)
            {
                Database = "postgres"
            };
            return npgsqlConnectionStringBuilder.ConnectionString;
        }
        protected static IDbCommand GetPostgreSqlAdminRolesCommand(
            IDbConnection conn,
            string currentDatabase)
        {
            IDbCommand command = conn.CreateCommand();
            command.Parameters.Add(new NpgsqlParameter
            {
                ParameterName = "databaseName",
                Value = currentDatabase
            });
            // Returns native booleans, read later with GetBoolean at indexes 0 to 3. IS_OWNER
            // comes from rolsuper of CURRENT_USER, and CAN_CREATE_DATABASES from rolcreatedb. The
            // existence test compares lower-cased names. has_database_privilege sits behind the
            // same EXISTS test, so it is evaluated only for a database that is present.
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

        /// <summary>
        /// Column 0 is the rolsuper flag. When it is true, every status is Ok and no further check
        /// matters. When it is false, null hands control to the database-level checks.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? GetPostgreSqlConnectionReportFromSuperUser(IDataReader reader)
        {
            bool superUser = reader.GetBoolean(0);
            if (superUser == false)
                return null;
            return new DatabaseProviderTestConnectionInfo
            {
                CanAlterTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                CanCreateTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                CanDropTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Ok
            };
        }

        /// <summary>
        /// Same decision table as GetSqlServerConnectionReportFromDatabaseRoles, using boolean
        /// columns. Example: exists true and access false gives Open and Exists Ok. Exists false
        /// and canCreate true gives CanBeCreated throughout, except Open Ok.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? GetPostgreSqlConnectionReportFromDatabaseRoles(IDataReader reader)
        {
            bool hasDatabaseAccess = reader.GetBoolean(1);
            bool databaseExists = reader.GetBoolean(2);
            bool canCreateDatabases = reader.GetBoolean(3);
            
            if (databaseExists && !hasDatabaseAccess)
            {
                return new DatabaseProviderTestConnectionInfo
                {
                    CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                    DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Ok,
                };
            }

            if (databaseExists || !canCreateDatabases)
                return null;

            return new DatabaseProviderTestConnectionInfo
            {
                CanAlterTables = DatabaseProviderTestConnectionInfoStatus.CanBeCreated,
                CanCreateTables = DatabaseProviderTestConnectionInfoStatus.CanBeCreated,
                CanDropTables = DatabaseProviderTestConnectionInfoStatus.CanBeCreated,
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                DatabaseExists = DatabaseProviderTestConnectionInfoStatus.CanBeCreated
            };
        }

        /// <summary>
        /// An empty result set yields only CanOpenConnection Ok. Otherwise the superuser check
        /// comes before the database-role table, mirroring the SQL Server path.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo? GetPostgreSqlConnectionReportFromAdminRoles(IDbCommand command)
        {
            using IDataReader reader = command.ExecuteReader();
            if (reader.Read() == false)
            {
                return new DatabaseProviderTestConnectionInfo
                {
                    CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok
                };
            }

            var superUserRoles = GetPostgreSqlConnectionReportFromSuperUser(reader);
            if (superUserRoles != null) return superUserRoles;

            return GetPostgreSqlConnectionReportFromDatabaseRoles(reader);
        }

        protected static IDbCommand GetPostgreSqlRolesCommand(IDbConnection conn)
        {
            IDbCommand command = conn.CreateCommand();
            // Runs in the target database after ChangeDatabase. current_schema is the first
            // existing schema on the search path. Five columns come back, 0 to 4, and the last
            // reports whether current_user owns "__EFMigrationsHistory" in that schema.
            command.CommandText = @"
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
                    )) as USER_IS_OWNER_OF_TABLE";
            return command;
        }

        protected static DatabaseProviderTestConnectionInfo GetPostgreSqlConnectionReportFromRoles(IDbConnection conn)
        {
            using IDataReader reader = GetPostgreSqlRolesCommand(conn)
                .ExecuteReader();
            if (reader.Read())
            {
                return GetPostgreSqlTestConnectionInfo(reader);
            }

            return new DatabaseProviderTestConnectionInfo()
            {
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok
            };
        }

        /// <summary>
        /// Reads the five columns. Index 4, table ownership, is the value used for both
        /// canDropTable and canAlterTable. Example: the migrations table is absent and the user is
        /// not its owner, so Alter and Drop are CanBeCreated. Create depends only on the schema
        /// CREATE privilege.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfo GetPostgreSqlTestConnectionInfo(IDataReader reader)
        {
            bool currentDatabaseExists = reader.GetBoolean(0);
            bool canCreateDatabases = reader.GetBoolean(1);
            bool migrationTableExists = reader.GetBoolean(2); 
            bool canCreateTables = reader.GetBoolean(3);
            bool canDropTable = reader.GetBoolean(4);
            bool canAlterTable = reader.GetBoolean(4);
            return new DatabaseProviderTestConnectionInfo
            {
                CanAlterTables = GetCanAlterTableStatus(migrationTableExists, canAlterTable),
                CanCreateTables = GetCanCreatePostgresTablesStatus(canCreateTables),
                CanDropTables = GetCanDropTableStatus(migrationTableExists, canDropTable),
                CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                DatabaseExists = GetDatabaseExistenceStatus(currentDatabaseExists, canCreateDatabases)
            };
        }

        /// <summary>
        /// Example: the database is missing and canCreateDatabases is true, giving CanBeCreated. If
        /// canCreateDatabases were false, the result would be NotEnoughPermissions. An existing
        /// database is Ok regardless of the create right.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfoStatus GetDatabaseExistenceStatus(
            bool currentDatabaseExists,
            bool canCreateDatabases)
        {
            if (currentDatabaseExists)
                return DatabaseProviderTestConnectionInfoStatus.Ok;
            if (canCreateDatabases == false)
                return DatabaseProviderTestConnectionInfoStatus.NotEnoughPermissions;
            return DatabaseProviderTestConnectionInfoStatus.CanBeCreated;
        }
        /// <summary>
        /// Ok only when the database exists and table creation is allowed. CanBeCreated when both
        /// are false. The mixed cases, exists without the right or the right without the database,
        /// give NotEnoughPermissions.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfoStatus GetCanCreateSqlServerTablesStatus(
            bool currentDatabaseExists,
            bool canCreateTables)
        {
            if (currentDatabaseExists && canCreateTables)
                return DatabaseProviderTestConnectionInfoStatus.Ok;
            if (currentDatabaseExists == false && canCreateTables == false)
                return DatabaseProviderTestConnectionInfoStatus.CanBeCreated;
            return DatabaseProviderTestConnectionInfoStatus.NotEnoughPermissions;
        }
        /// <summary>
        /// Has no CanBeCreated outcome. The schema CREATE privilege alone decides between Ok and
        /// NotEnoughPermissions.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfoStatus GetCanCreatePostgresTablesStatus(bool canCreateTables)
        {
            if (canCreateTables)
                return DatabaseProviderTestConnectionInfoStatus.Ok;
            return DatabaseProviderTestConnectionInfoStatus.NotEnoughPermissions;
        }

        /// <summary>
        /// Ok when the migrations table exists and the alter right is reported. CanBeCreated when
        /// the table is absent and the right is 0, which is what the SQL Server ISNULL fold yields
        /// for a missing table. NotEnoughPermissions otherwise, for example an existing table with
        /// the right at 0.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfoStatus GetCanAlterTableStatus(
            bool migrationTableExists,
            bool canAlterTable)
        {
            if (migrationTableExists && canAlterTable)
                return DatabaseProviderTestConnectionInfoStatus.Ok;
            if (migrationTableExists == false && canAlterTable == false)
                return DatabaseProviderTestConnectionInfoStatus.CanBeCreated;
            return DatabaseProviderTestConnectionInfoStatus.NotEnoughPermissions;
        }
        /// <summary>
        /// Same three-way rule as the alter status. Example: the table is absent but the drop
        /// column is 1, so the mixed case returns NotEnoughPermissions rather than CanBeCreated.
        /// </summary>
        protected static DatabaseProviderTestConnectionInfoStatus GetCanDropTableStatus(
            bool migrationTableExists,
            bool canDropTable)
        {
            if (migrationTableExists && canDropTable)
                return DatabaseProviderTestConnectionInfoStatus.Ok;
            if (migrationTableExists == false && canDropTable == false)
                return DatabaseProviderTestConnectionInfoStatus.CanBeCreated;
            return DatabaseProviderTestConnectionInfoStatus.NotEnoughPermissions;
        }

        /// <summary>
        /// Creates the connection without a string, because
        /// ConnectToDefaultDbAndCheckSqlServerAdminRoles assigns the master connection string
        /// itself. The using disposes it once the report has been built.
        /// </summary>
        private static DatabaseProviderTestConnectionInfo GetSqlServerConnectionReport(string connectionString)
        {
            using var conn = new SqlConnection();
            return GetConnectionReportFromSqlServer(conn, connectionString);
        }

        /// <summary>
        /// Mirrors the SQL Server wrapper. The connection string is assigned inside
        /// ConnectToDefaultDbAndCheckPostgreSqlAdminRoles, and the connection is disposed after the
        /// report is returned.
        /// </summary>
        private static DatabaseProviderTestConnectionInfo GetPostgreSqlConnectionReport(string connectionString)
        {
            using var conn = new NpgsqlConnection();
            return GetConnectionReportFromPostgreSql(conn, connectionString);
        }

        private static DatabaseProviderTestConnectionInfo? GetSqLiteConnectionReport(string connectionString)
        {
            // Construction sits inside the try, so an invalid connection string lands in the same
            // catch as a failed Open. A successful Open alone marks every status Ok, with no
            // permission query.
            try
            {
                using var conn = new SqliteConnection(connectionString);
                conn.Open();
                return new DatabaseProviderTestConnectionInfo
                {
                    CanAlterTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                    CanCreateTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                    CanDropTables = DatabaseProviderTestConnectionInfoStatus.Ok,
                    CanOpenConnection = DatabaseProviderTestConnectionInfoStatus.Ok,
                    DatabaseExists = DatabaseProviderTestConnectionInfoStatus.Ok
                };
            }
            catch
            {
                // The file could not be opened, so every status stays at its default.
                return new DatabaseProviderTestConnectionInfo();
            }
        }
    }
}
