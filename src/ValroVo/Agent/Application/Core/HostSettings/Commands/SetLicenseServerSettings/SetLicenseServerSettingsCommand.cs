/*
 * MediatR request for the Host's license server settings; a null value asks the handler to clear
 * them.
 */
using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetLicenseServerSettings;

public record SetLicenseServerSettingsCommand(LicenseServerSettingsResource? LicenseServer) : IRequest<Unit>;
