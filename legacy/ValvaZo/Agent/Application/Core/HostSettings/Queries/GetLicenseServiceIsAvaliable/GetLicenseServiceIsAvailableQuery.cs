/*
 * MediatR query wrapping license server settings, answered with true when the server accepts a TCP
 * connection or an ErrorMessage otherwise.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetLicenseServiceIsAvaliable
{
    public record GetLicenseServiceIsAvailableQuery(LicenseServerSettingsResource licenseServerSettingsResource) : IRequest<OneOf<bool, ErrorMessage>>
    {
        public LicenseServerSettingsResource LicenseServerSettingsResource { get; } = licenseServerSettingsResource;
    }
}
