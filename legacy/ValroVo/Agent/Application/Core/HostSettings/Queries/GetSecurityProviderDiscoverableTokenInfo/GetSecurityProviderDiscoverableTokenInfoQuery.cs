/*
 * MediatR query carrying the discovery endpoint URL and the credentials for the token request; its
 * handler returns the token's issuer and username, or an ErrorMessage.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableTokenInfo
{
    public record GetSecurityProviderDiscoverableTokenInfoQuery : IRequest<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
    {
        public string? DiscoveryEndpoint { get; set; }

        public string? Username { get; set; }

        public string? Password { get; set; }
    }
}
