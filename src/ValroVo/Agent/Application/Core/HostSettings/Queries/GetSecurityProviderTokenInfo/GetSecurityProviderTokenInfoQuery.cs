/*
 * Input for testing a security provider: the JWKS and create-token URLs plus the credentials. The
 * handler keeps Password out of its log.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderTokenInfo;

public record GetSecurityProviderTokenInfoQuery :
    IRequest<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
{
    public string? JwksUrl { get; set; }
    public string? CreateTokenUrl { get; set; }
    
    public string? Username { get; set; }
    public string? Password { get; set; }
}
