/*
 * Declares a MediatR query with no parameters, answered with either the host's discoverable
 * security provider settings or an error message.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableSettings
{
using MediatR;
using ValvaZo.Agent.Application.Core.Common;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

    public record GetSecurityProviderDiscoverableSettingsQuery :
        IRequest<OneOf<SecurityProviderDiscoverableSettingsResource, ErrorMessage>>;
}
