/*
 * Parameterless request for the host's port, answered as a number or an ErrorMessage.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetHostPortSettings;

public record GetHostPortSettingsQuery : IRequest<OneOf<int, ErrorMessage>>;
