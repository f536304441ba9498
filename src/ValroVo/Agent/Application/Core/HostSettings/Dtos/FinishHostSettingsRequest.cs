/*
 * Holds the three URIs submitted to finish host settings, each settable only during
 * initialization.
 */
namespace ValroVo.Agent.Application.Core.HostSettings.Dtos;

public record FinishHostSettingsRequest
{
    public string ValroVoPublicUri { get; init; }
    public string ConnectorUri { get; init; }
    public string ErpIntegrationSetupUri { get; init; }
}
