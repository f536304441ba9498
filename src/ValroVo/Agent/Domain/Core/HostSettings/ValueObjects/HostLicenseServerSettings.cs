/*
 * Holds license server values, all nullable so any may be left unset.
 */
namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostLicenseServerSettings
{
    public string? HostName { get; init; }
    public int? Port { get; init; }
    public string? FederalId { get; init; }
    public string? ValrelinId { get; init; }
}
