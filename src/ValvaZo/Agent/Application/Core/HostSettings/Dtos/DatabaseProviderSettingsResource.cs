/*
 * Database provider name and connection string held together as settings data.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos;

public record DatabaseProviderSettingsResource
{
    public string Provider { get; set; }
    public string ConnectionString { get; set; }
}
