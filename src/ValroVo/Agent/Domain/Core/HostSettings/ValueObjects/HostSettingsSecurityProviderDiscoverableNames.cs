/*
 * Holds constant configuration keys for the first Security entry; each key has index 0 in its
 * path.
 */
namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostSettingsSecurityProviderDiscoverableNames
{
    public const string Issuer = "Security__0__Issuer";
    public const string DiscoveryEndpoint = "Security__0__DiscoveryEndpoint";
    public const string AdminUsername = "Security__0__AdminUsername";
    public const string Provider = "Security__0__Provider";
    public const string DisplayName = "Security__0__DisplayName";
    /// <summary>
    /// Only the discovery endpoint key is listed for cleaning, and the other four keys are left
    /// out.
    /// </summary>
    public static readonly string[] KeysToClean = { DiscoveryEndpoint };
}
