using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;

namespace ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

/// <summary>
/// Provider is read-only and always "Valrelin"; only the endpoint and identity fields come from
/// settings.
/// </summary>
public record HostSettingsSecurityProvider : IHostSettingsSecurityProvider
{
    #region PublicMembers

    public string Provider
    {
        get
        {
            return _Provider;
        }
    }

    public string Issuer { get; set; }

    public string CreateTokenEndpoint { get; set; }

    public string JwksEndpoint { get; set; }

    public string ApiBaseUrl { get; set; }

    public string AdminUsername { get; set; }

    public string DisplayName { get; set; }

    #endregion PublicMembers

    #region PrivateMembers

    /// <summary>
    /// Fixed value, so a configured Security__0__Provider entry cannot change what this record
    /// reports.
    /// </summary>
    private readonly string _Provider = "Valrelin";

    #endregion PrivateMembers
}
