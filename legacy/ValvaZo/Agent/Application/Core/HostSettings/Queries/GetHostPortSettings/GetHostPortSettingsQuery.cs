/*
 * Parameterless MediatR request that GetHostPortSettingsHandler answers with a port number.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetHostPortSettings
{
    public record GetHostPortSettingsQuery : IRequest<OneOf<int, ErrorMessage>>
    { }
}
