/*
 * A parameterless query asking for the Host's stored security provider settings; it is answered
 * with the resource or an error.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderSettings;

public record GetSecurityProviderSettingsQuery: IRequest<OneOf<SecurityProviderSettingsResource, ErrorMessage>>;
