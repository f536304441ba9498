/*
 * Setting keys for the first entry of a Security list, written with double underscores as in
 * environment variables. Index 0 means only that one entry is addressed.
 */
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostSettingsSecurityProviderNames
{
    #region PublicMembers

    public const string ISSUER = "Security__0__Issuer";

    public const string CREATE_TOKEN_ENDPOINT = "Security__0__CreateTokenEndpoint";

    public const string JWKS_ENDPOINT = "Security__0__JwksEndpoint";

    public const string API_BASE_URL = "Security__0__ApiBaseUrl";

    public const string ADMIN_USERNAME = "Security__0__AdminUsername";

    public const string PROVIDER = "Security__0__Provider";

    public const string DISPLAY_NAME = "Security__0__DisplayName";

    /// <summary>
    /// These repeat the strings of API_BASE_URL, CREATE_TOKEN_ENDPOINT and JWKS_ENDPOINT rather
    /// than referring to those constants, so a change to any of them has to be copied here by hand.
    /// </summary>
    public static readonly string[] KEYS_TO_CLEAN =
    {
        "Security__0__ApiBaseUrl",
        "Security__0__CreateTokenEndpoint",
        "Security__0__JwksEndpoint"
    };

    #endregion PublicMembers
}
