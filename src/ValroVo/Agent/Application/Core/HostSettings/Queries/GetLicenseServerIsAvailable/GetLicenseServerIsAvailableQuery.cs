/*
 * Request to test reachability of the license server described by Settings.
 */
using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerIsAvailable;

public record GetLicenseServerIsAvailableQuery(
     LicenseServerSettingsResource Settings
) : IRequest<Unit>;
