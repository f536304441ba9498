/*
 * Declares a parameterless MediatR query answered with the host's full security provider settings
 * or an error message.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderSettings
{
    using MediatR;
    using ValvaZo.Agent.Application.Core.Common;
    using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
    using OneOf;
    using ValvaZo.Agent.Application.Core.Common.Dtos;

    public record GetSecurityProviderSettingsQuery :
        IRequest<OneOf<SecurityProviderSettingsResource, ErrorMessage>>;
}
