/*
 * Holds the result of a database connection test as five status flags, each starting at Fail, so a
 * check that is never run reads as failed. Each flag has a public setter, which lets the code
 * running the test mark each check it passes.
 */
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;

namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public record DatabaseProviderTestConnectionInfo
{
    #region PublicMembers

    /// <summary>
    /// One instance shared by every reader. Its properties are settable, so a value set through
    /// Default is seen by every holder of it.
    /// </summary>
    public static readonly DatabaseProviderTestConnectionInfo Default = new DatabaseProviderTestConnectionInfo();

    public DatabaseProviderTestConnectionInfoStatus CanOpenConnection { get; set; } = DatabaseProviderTestConnectionInfoStatus.Fail;
    public DatabaseProviderTestConnectionInfoStatus DatabaseExists { get; set; } = DatabaseProviderTestConnectionInfoStatus.Fail;
    public DatabaseProviderTestConnectionInfoStatus CanCreateTables { get; set; } = DatabaseProviderTestConnectionInfoStatus.Fail;
    public DatabaseProviderTestConnectionInfoStatus CanDropTables { get; set; } = DatabaseProviderTestConnectionInfoStatus.Fail;
    public DatabaseProviderTestConnectionInfoStatus CanAlterTables { get; set; } = DatabaseProviderTestConnectionInfoStatus.Fail;

    #endregion PublicMembers
}
