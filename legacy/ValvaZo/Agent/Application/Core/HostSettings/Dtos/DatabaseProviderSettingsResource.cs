/*
 * Carries a database provider name together with its connection string.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos
{
    public record DatabaseProviderSettingsResource
    {
        public string Provider { get; set; }
        public string ConnectionString { get; set; }
    }
}
