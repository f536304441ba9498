/*
 * Holds one status for each database capability check: opening a connection, whether the database
 * exists, and creating, dropping and altering tables.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos
{
    public record DatabaseProviderTestConnectionInfo()
    {
        /// <summary>
        /// Every status starts at None and the setters are public, so a status still at None was
        /// never assigned after construction.
        /// </summary>
        public DatabaseProviderTestConnectionInfoStatus CanOpenConnection { get; set; } = DatabaseProviderTestConnectionInfoStatus.None;
        public DatabaseProviderTestConnectionInfoStatus DatabaseExists { get; set; } = DatabaseProviderTestConnectionInfoStatus.None;
        public DatabaseProviderTestConnectionInfoStatus CanCreateTables { get; set; } = DatabaseProviderTestConnectionInfoStatus.None;
        public DatabaseProviderTestConnectionInfoStatus CanDropTables { get; set; } = DatabaseProviderTestConnectionInfoStatus.None;
        public DatabaseProviderTestConnectionInfoStatus CanAlterTables { get; set; } = DatabaseProviderTestConnectionInfoStatus.None;
    }
}
