/*
 * MediatR request for GetLicenseServiceIsAvaliableHandler carrying a
 * LicenseServerSettingsResource, the same type GetLicenseServerSettingsHandler returns, whose
 * HostName and Port the handler dials. The property can be set only through the constructor.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetLicenseServiceIsAvaliable
{
    public record GetLicenseServiceIsAvaliableQuery : IRequest<OneOf<bool, ErrorMessage>>
    {
        public GetLicenseServiceIsAvaliableQuery(LicenseServerSettingsResource licenseServerSettingsResource)
        {
            LicenseServerSettingsResource = licenseServerSettingsResource;
        }

        public LicenseServerSettingsResource LicenseServerSettingsResource { get; }
    }
}
