/*
 * Setting keys for the default Kestrel certificate path, key path and password. Double underscores
 * are the environment-variable form of nested configuration sections.
 */
using ValvaZo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostCertificateSettingsKeys
{
    #region PublicMembers

    public const string Path = "Kestrel__Certificates__Default__Path";
    public const string KeyPath = "Kestrel__Certificates__Default__KeyPath";
    public const string Password = "Kestrel__Certificates__Default__Password";

    #endregion PublicMembers
}
