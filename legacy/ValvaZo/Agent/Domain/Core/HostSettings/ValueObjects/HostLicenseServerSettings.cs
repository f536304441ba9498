/*
 * Mutable license server values; every field is nullable, so unset ones stay null.
 */
namespace ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostLicenseServerSettings
{
    public string? HostName { get; set; }
    public int? Port { get; set; }
    public string? FederalId { get; set; }
}
