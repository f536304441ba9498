/*
 * Parameterless request for the stored license server settings resource.
 */
using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerSettings;

public record GetLicenseServerSettingsQuery
    : IRequest<LicenseServerSettingsResource>;
