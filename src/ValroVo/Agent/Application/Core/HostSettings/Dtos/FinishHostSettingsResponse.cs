/*
 * Reports a separate success flag and message for each of three finish steps.
 */
namespace ValroVo.Agent.Application.Core.HostSettings.Dtos;

public record FinishHostSettingsResponse(
    FinishHostSettingsStatus ValroVoStatus,
    FinishHostSettingsStatus ConnectorSetupStatus,
    FinishHostSettingsStatus ErpIntegrationStatus
);
