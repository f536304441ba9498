/*
 * Names of the setting keys that carry the host's listening URLs. The older key stays but is
 * marked obsolete in favour of ServerUrlsKey.
 */
using System;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public abstract record HostAppPortSettingsNames
{
    #region PublicMembers
    
    [Obsolete($"Utilize '{nameof(ServerUrlsKey)}' no lugar")]
    public const string HOST_APP_URL = "ASPNETCORE_URLS";
    
    public const string ServerUrlsKey = "URLS";

    #endregion PublicMembers
}
