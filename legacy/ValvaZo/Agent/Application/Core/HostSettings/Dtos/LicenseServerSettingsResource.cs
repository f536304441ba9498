/*
 * Host, port and federal id of a license server, all nullable.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos
{
    public record LicenseServerSettingsResource
    {
        public string? HostName { get; set; }

        public int? Port { get; set; }

        public string? FederalId { get; set; }
    }
}
