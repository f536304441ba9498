/*
 * Parameterless MediatR request that GetLicenseServerSettingsHandler answers with the license
 * server's host, port and federal id.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerSettings
{
    public record GetLicenseServerSettingsQuery : IRequest<OneOf<LicenseServerSettingsResource, ErrorMessage>>
    { }
}
