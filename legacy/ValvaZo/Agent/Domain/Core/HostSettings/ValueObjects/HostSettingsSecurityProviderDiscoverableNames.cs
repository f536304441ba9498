/*
 * Environment variable names for the first element, index 0, of the Security configuration array,
 * so each maps to a key such as Security:0:Issuer.
 */
namespace ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostSettingsSecurityProviderDiscoverableNames
{
    public const string ISSUER = "Security__0__Issuer";
    public const string DISCOVERY_ENDPOINT = "Security__0__DiscoveryEndpoint";
    public const string ADMIN_USERNAME = "Security__0__AdminUsername";
    public const string PROVIDER = "Security__0__Provider";
    public const string DISPLAY_NAME = "Security__0__DisplayName";

    /// <summary>
    /// Of the five names, only the discovery endpoint key is listed as one to clean.
    /// </summary>
    public static readonly string[] KEYS_TO_CLEAN = {
        DISCOVERY_ENDPOINT
    };
}
