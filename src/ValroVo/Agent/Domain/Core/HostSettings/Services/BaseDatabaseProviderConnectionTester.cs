using System;
using System.Data;
using Microsoft.Extensions.Logging;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

/// <summary>
/// Base para o componentes utilizados para testar a conexão aos bancos de dados
/// </summary>
public abstract class BaseDatabaseProviderConnectionTester : IDatabaseProviderConnectionTester
{
    private readonly ILogger<BaseDatabaseProviderConnectionTester> _logger;

    /// <inheritdoc />
    public abstract string DatabaseProvider { get; }

    /// <summary>
    /// Inicia uma nova instância da classe <see cref="BaseDatabaseProviderConnectionTester"/>.
    /// </summary>
    protected BaseDatabaseProviderConnectionTester(ILogger<BaseDatabaseProviderConnectionTester> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public ValueObjects.DatabaseProviderTestConnectionInfo TestConnection(string connectionString)
    {
        try
        {
            using IDbConnection conn = GetDbConnection(connectionString);
            // The connection string is read back from the connection rather than taken from the
            // argument, so the report works with whatever form the provider stored.
            return GetConnectionReport(conn, conn.ConnectionString);
        }
        catch (ArgumentException ex)
        {
            // A string the provider cannot parse opens no connection: every check stays at Fail.
            _logger.LogWarning(ex, "A cadeia de conexão informada é inválida");
            return new ValueObjects.DatabaseProviderTestConnectionInfo();
        }
    }

    /// <summary>
    /// Obtém a conexão com a base de dados
    /// </summary>
    /// <param name="connectionString">String de conexão para a base de dados</param>
    /// <returns>Uma implementação de <see cref="IDbConnection"/></returns>
    protected abstract IDbConnection GetDbConnection(string connectionString);

    /// <summary>
    /// Recupera o nome da base de dados que será criada
    /// </summary>
    /// <param name="connectionString">Cadeia de conexão da base de dados</param>
    /// <returns>Nome da base de dados</returns>
    protected abstract string GetDatabaseName(string connectionString);

    /// <summary>
    /// Recupera o nome do servidor
    /// </summary>
    /// <param name="connectionString">Cadeia de conexão da base de dados</param>
    /// <returns>Nome do servidor</returns>
    protected abstract string GetServerName(string connectionString);

    /// <summary>
    /// Recupera uma cadeia de conexão para a base de dados default do servidor
    /// </summary>
    /// <param name="connectionString">Cadeia de conexão da base de dados</param>
    /// <returns>Nova cadeia de conexão com a base default</returns>
    protected abstract string GetConnectionStringWithDefaultDatabase(string connectionString);

    /// <summary>
    /// Obtém o comando para executar a consulta que obtem se o usuário informado na connection string é administrador
    /// </summary>
    /// <param name="conn">Conexão com o banco de dados</param>
    /// <param name="currentDatabase">Nome da base de de dados atual</param>
    /// <returns>Comando para executar a consulta</returns>
    protected abstract IDbCommand GetAdminRolesCommand(IDbConnection conn, string currentDatabase);

    /// <summary>
    /// Obtém o relatório de conexão com a base de dados com base no usuário informado na connection string é administrador de servidor
    /// </summary>
    /// <returns>Uma representação de <see cref="ValueObjects.DatabaseProviderTestConnectionInfo"/></returns>
    protected abstract ValueObjects.DatabaseProviderTestConnectionInfo GetConnectionReportFromSuperUser(IDataReader reader);

    /// <summary>
    /// Obtém o relatório de conexão com a base de dados com base no usuário informado na connection string e suas roles
    /// </summary>
    /// <returns>Uma representação de <see cref="ValueObjects.DatabaseProviderTestConnectionInfo"/></returns>
    protected abstract ValueObjects.DatabaseProviderTestConnectionInfo GetConnectionReportFromDatabaseRoles(IDataReader reader);

    /// <summary>
    /// Recupera o resultado do teste de conexão a partir do serializador
    /// </summary>
    /// <param name="reader">Serializador</param>
    /// <returns>Resultado do teste de conexão</returns>
    protected abstract ValueObjects.DatabaseProviderTestConnectionInfo GetTestConnectionInfo(IDataReader reader);

    /// <summary>
    /// Detecta se o usuário é dono da base de dados
    /// </summary>
    /// <param name="reader">Serializador</param>
    /// <returns>True caso usuário seja dono da base. Caso contrário, false</returns>
    protected abstract bool IsOwner(IDataReader reader);

    /// <summary>
    /// Obtém o comando para executar a consulta de roles do usuário
    /// </summary>
    /// <param name="conn">Conexão com o banco de dados</param>
    /// <returns>Comando para executar a consulta</returns>
    protected abstract IDbCommand GetRolesCommand(IDbConnection conn);

    /// <summary>
    /// Obtém o comando para executar a consulta que verifica se o usuário é o dono da base de dados atual
    /// </summary>
    /// <param name="conn">Conexão com o banco de dados</param>
    /// <returns>Comando para executar a consulta</returns>
    protected abstract IDbCommand GetIsOwnerCommand(IDbConnection conn);

    /// <summary>
    /// Recupera o status do relatório para a permissão de alterar tabelas
    /// </summary>
    /// <param name="canAlterTable">Valor que define se pode alterar tabelas</param>
    /// <returns>Status do relatório</returns>
    protected static ValueObjects.DatabaseProviderTestConnectionInfoStatus GetCanAlterTableStatus(bool canAlterTable)
    {
        // Success when the permission is held, Fail otherwise; there is no Warning state for table
        // permissions.
        return canAlterTable
            ? ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success
            : ValueObjects.DatabaseProviderTestConnectionInfoStatus.Fail;
    }

    /// <summary>
    /// Recupera o status do relatório para a permissão de deletar tabelas
    /// </summary>
    /// <param name="canDropTable">Valor que define se pode deletar tabelas</param>
    /// <returns>Status do relatório</returns>
    protected static ValueObjects.DatabaseProviderTestConnectionInfoStatus GetCanDropTableStatus(bool canDropTable)
    {
        return canDropTable
            ? ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success
            : ValueObjects.DatabaseProviderTestConnectionInfoStatus.Fail;
    }

    /// <summary>
    /// Recupera o status do relatório de existência da base de dados
    /// </summary>
    /// <param name="currentDatabaseExists">Valor que determina se a base de dados atual existe</param>
    /// <param name="canCreateDatabases">Valor que determina se pode criar bases de dados</param>
    /// <returns>Status do relatório</returns>
    protected static ValueObjects.DatabaseProviderTestConnectionInfoStatus GetDatabaseExistenceStatus(bool currentDatabaseExists, bool canCreateDatabases)
    {
        // A missing database is only a Warning when the user can create it, e.g. (false, true)
        // gives Warning and (false, false) gives Fail.
        return currentDatabaseExists
            ? ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success
            : canCreateDatabases
                ? ValueObjects.DatabaseProviderTestConnectionInfoStatus.Warning
                : ValueObjects.DatabaseProviderTestConnectionInfoStatus.Fail;
    }

    /// <summary>
    /// Obtém o relatório de conexão com a base de dados
    /// </summary>
    /// <param name="conn">Conexão com o banco de dados</param>
    /// <param name="connectionString">String de conexão para a base de dados</param>
    /// <returns>Um implementação de <see cref="ValueObjects.DatabaseProviderTestConnectionInfo"/></returns>
    protected virtual ValueObjects.DatabaseProviderTestConnectionInfo GetConnectionReport(IDbConnection conn, string connectionString)
    {
        // The admin check runs first on the server's default database; only when it yields null
        // does the informed database get checked, which needs the connection already open from
        // that first step.
        return ConnectToDefaultDbAndCheckAdminRoles(conn, connectionString) ?? ChangeDatabaseToInformedAndCheckRoles(conn, connectionString);
    }

    /// <summary>
    /// Recupera o relatório de conexão com a base de dados default do servidor e verifica se o usuário é administrador
    /// </summary>
    /// <param name="conn">Conexão com o banco de dados</param>
    /// <param name="connectionString">String de conexão para a base de dados</param>
    /// <returns>Um implementação de <see cref="ValueObjects.DatabaseProviderTestConnectionInfo"/></returns>
    protected virtual ValueObjects.DatabaseProviderTestConnectionInfo ConnectToDefaultDbAndCheckAdminRoles(IDbConnection conn, string connectionString)
    {
        _logger.LogInformation("Conectando com a base dados default e checando as permissões de administrador");
        string currentDatabase = GetDatabaseName(connectionString);
        string serverName = GetServerName(connectionString);

        // Without both names there is nothing to switch to later, so this returns an empty report,
        // which is non-null and ends the whole test without trying the per-database path.
        if (string.IsNullOrWhiteSpace(currentDatabase) || string.IsNullOrWhiteSpace(serverName))
        {
            _logger.LogWarning("A base atual ou o servidor é nulo ou vazio");
            return new ValueObjects.DatabaseProviderTestConnectionInfo();
        }

        try
        {
            // The string is swapped before opening so the first session lands on the default
            // database; the informed database may not exist yet, and its existence is what the
            // admin query reports.
            conn.ConnectionString = GetConnectionStringWithDefaultDatabase(connectionString);
            conn.Open();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ocorreu algum erro ao tentar abrir uma conexão com a base dados");
            return new ValueObjects.DatabaseProviderTestConnectionInfo();
        }

        try
        {
            using IDbCommand command = GetAdminRolesCommand(conn, currentDatabase);
            // Any non-null report returned here, including a non-admin one built from roles, skips
            // ChangeDatabaseToInformedAndCheckRoles.
            return GetConnectionReportFromAdminRoles(command);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ocorreu algum erro ao recuperar as permissões de administrador");
            // Reaching this point proves the open worked, so only CanOpenConnection is marked
            // Success and every permission stays at its default.
            return new ValueObjects.DatabaseProviderTestConnectionInfo { CanOpenConnection = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success };
        }
    }

    /// <summary>
    /// Recupera o relatório de conexão com a base de dados default e verifica se o usuário é administrador
    /// </summary>
    /// <param name="command">Comando a ser executado</param>
    /// <returns>Um implementação de <see cref="ValueObjects.DatabaseProviderTestConnectionInfo"/></returns>
    protected virtual ValueObjects.DatabaseProviderTestConnectionInfo GetConnectionReportFromAdminRoles(IDbCommand command)
    {
        _logger.LogInformation("Executando a consulta: {Command}", [command.CommandText]);
        using IDataReader reader = command.ExecuteReader();

        // No row still means the connection opened, so only that status is set.
        if (!reader.Read())
        {
            _logger.LogWarning("A consulta não retornou nenhuma linha");
            return new ValueObjects.DatabaseProviderTestConnectionInfo { CanOpenConnection = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success };
        }

        // A null return is the signal that the user is not a server admin; the same row is then
        // read again for database roles.
        ValueObjects.DatabaseProviderTestConnectionInfo? reportFromSuperUser = GetConnectionReportFromSuperUser(reader);
        if (reportFromSuperUser is not null)
            return reportFromSuperUser;

        _logger.LogInformation("Usuário não é administrador");
        return GetConnectionReportFromDatabaseRoles(reader);
    }

    /// <summary>
    /// Altera a base de dados atual para a base informada na cadeia de conexão e recupera se o usuário é o dono da base, 
    /// caso o usuário não seja dono da base recupera as roles e recupera o resultado do relatório de teste de conexão
    /// </summary>
    /// <param name="conn">Conexão com o banco de dados</param>
    /// <param name="connectionString">String de conexão para a base de dados</param>
    /// <returns>Um implementação de <see cref="ValueObjects.DatabaseProviderTestConnectionInfo"/></returns>
    protected virtual ValueObjects.DatabaseProviderTestConnectionInfo ChangeDatabaseToInformedAndCheckRoles(IDbConnection conn, string connectionString)
    {
        _logger.LogInformation("Conectando com a base dados e checando as permissões do usuário");
        string currentDatabase = GetDatabaseName(connectionString);
        try
        {
            // Relies on the connection opened by ConnectToDefaultDbAndCheckAdminRoles;
            // ChangeDatabase on a closed connection throws and lands in the catch below.
            conn.ChangeDatabase(currentDatabase);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ocorreu algum erro ao alterar a base dados para {CurrentDatabase}", currentDatabase);
            // An empty report here leaves CanOpenConnection unset even though the earlier open
            // succeeded.
            return new ValueObjects.DatabaseProviderTestConnectionInfo();
        }

        try
        {
            // Ownership grants every permission at once, so the role query runs only when the
            // owner check returns null.
            return GetConnectionReportIfOwner(conn) ?? GetConnectionReportFromRoles(conn);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Ocorreu algum erro ao recuperar as permissões do usuário");
            return new ValueObjects.DatabaseProviderTestConnectionInfo { CanOpenConnection = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success };
        }
    }

    /// <summary>
    /// Obtém o relatório de conexão com a base de dados caso o usuário for o dono da base
    /// </summary>
    /// <param name="conn">Conexão com o banco de dados</param>
    /// <returns>Um implementação de <see cref="ValueObjects.DatabaseProviderTestConnectionInfo"/></returns>
    protected virtual ValueObjects.DatabaseProviderTestConnectionInfo? GetConnectionReportIfOwner(IDbConnection conn)
    {
        using IDbCommand command = GetIsOwnerCommand(conn);
        _logger.LogInformation("Executando a consulta: {Command}", [command.CommandText]);
        using IDataReader reader = command.ExecuteReader();
        // Read must come first; IsOwner reads columns of the current row.
        if (reader.Read() && IsOwner(reader))
        {
            return new ValueObjects.DatabaseProviderTestConnectionInfo
            {
                CanAlterTables = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success,
                CanCreateTables = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success,
                CanDropTables = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success,
                CanOpenConnection = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success,
                DatabaseExists = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success
            };
        }

        _logger.LogWarning("A consulta não retornou nenhuma linha");
        return null;
    }

    /// <summary>
    /// Obtém o relatório de conexão com a base de dados com base nas roles do usuário
    /// </summary>
    /// <param name="conn">Conexão com o banco de dados</param>
    /// <returns>Um implementação de <see cref="ValueObjects.DatabaseProviderTestConnectionInfo"/></returns>
    protected virtual ValueObjects.DatabaseProviderTestConnectionInfo GetConnectionReportFromRoles(IDbConnection conn)
    {
        using IDbCommand command = GetRolesCommand(conn);
        _logger.LogInformation("Executando a consulta: {Command}", [command.CommandText]);
        using IDataReader reader = command.ExecuteReader();
        if (reader.Read())
            return GetTestConnectionInfo(reader);
        _logger.LogWarning("A consulta não retornou nenhuma linha");
        return new ValueObjects.DatabaseProviderTestConnectionInfo { CanOpenConnection = ValueObjects.DatabaseProviderTestConnectionInfoStatus.Success };
    }
}
