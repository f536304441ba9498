/*
 * Holds the environment variable name ASP.NET Core reads for listening URLs.
 */
namespace ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostAppPortSettingsNames
{
    public const string HOST_APP_URL = "ASPNETCORE_URLS";
}
