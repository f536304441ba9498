/*
 * Provider name and connection string for one database setting. Nothing here checks them; the
 * Database specifications do.
 */
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;

namespace ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

public record Database
{
    #region PublicMembers

    public string Provider { get; set; }
    public string ConnectionString { get; set; }

    #endregion PublicMembers
}
