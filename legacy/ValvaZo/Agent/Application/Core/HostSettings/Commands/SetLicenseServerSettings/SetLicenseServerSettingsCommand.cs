/*
 * Carries license server settings as a MediatR request whose reply is either a success flag or an
 * ErrorMessage.
 */
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using MediatR;
using OneOf;

namespace ValvaZo.Agent.Application.Core.HostSettings.Commands.SetLicenseServerSettings
{
    public record SetLicenseServerSettingsCommand(LicenseServerSettingsResource LicenseServerSettingsResource) : IRequest<OneOf<bool, ErrorMessage>>;
}
