/*
 * Reads host URLs and ports from AppSettings. It prefers URLS, then ASPNETCORE_URLS, then a
 * built-in http address on port 7017.
 */
using System.Text.RegularExpressions;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Extensions;

namespace ValroVo.Agent.Domain.Core.HostSettings.Extensions;

public static class HostSettingsExtensions
{
    public static IEnumerable<int?> GetHostPortList(this IEnumerable<AppSettings> settings)
    {
        var urlConfig = GetHostUrls(settings);

        if (string.IsNullOrEmpty(urlConfig?.Trim()))
        {
            return [];
        }

        var regex = new Regex(@"http+s?://[^/]+:(?<port>\d+)", RegexOptions.None, TimeSpan.FromMilliseconds(150));
        var matches = regex.Matches(urlConfig!);

        var list = new List<int?>();
        foreach (Match m in matches)
        {
            var port = m.Result("${port}");
            // Digits beyond the int range make int.Parse throw OverflowException.
            list.Add(int.Parse(port));
        }
        return list;
    }

    /// <summary>
    /// An empty port list falls back to 7017.
    /// </summary>
    public static int GetHostPort(this IEnumerable<AppSettings> settings) => GetHostPortList(settings).FirstOrDefault() ?? 7017;
    public static IEnumerable<AppSettings> GetNonNullValues(this IEnumerable<AppSettings> settings)
        => settings.Where(x => x.Value != null);
    public static string GetHostUrls(this IEnumerable<AppSettings> settings)
        => (settings.GetByName<string>("URLS") ?? settings.GetByName<string>("ASPNETCORE_URLS") ?? $"{Uri.UriSchemeHttp}://*:7017").Trim();

}
