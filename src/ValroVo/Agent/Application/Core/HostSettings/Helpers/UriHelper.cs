/*
 * Static helpers that check for absolute http/https addresses, build a URL from the local host
 * name, and switch a URI's scheme, with the last two returning strings without a trailing slash.
 */
using System.Net;

namespace ValroVo.Agent.Application.Core.HostSettings.Helpers;

public static class UriHelper
{
    public static bool IsValidAbsoluteUri(string uri)
        => Uri.TryCreate(uri, UriKind.Absolute, out Uri? result) && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);

    public static string GetHostNameUrl(int port, bool useHttps)
    {
        // Passing an empty string to Dns.GetHostEntry resolves the local machine, so this is this
        // host's own name.
        string hostname = Dns.GetHostEntry(string.Empty).HostName;

        UriBuilder uriBuilder = new(useHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, hostname, port);

        return uriBuilder.Uri.AbsoluteUri.TrimEnd('/');
    }

    public static string ChangeScheme(string uri, bool useHttps)
    {
        UriBuilder uriBuilder = new(uri)
        {
            Scheme = useHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp
        };

        // A default port follows the new scheme (80 for http, 443 for https).
        if (new UriBuilder(uri).Uri.IsDefaultPort)
            uriBuilder.Port = -1;

        return uriBuilder.Uri.AbsoluteUri.TrimEnd('/');
    }
}
