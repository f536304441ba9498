/*
 * Query record with settable DiscoveryEndpoint, Username and Password properties. Its MediatR
 * response is either a SecurityProviderTokenInfoResource or an ErrorMessage.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.SecurityProvider;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableTokenInfo
{
    public record GetSecurityProviderDiscoverableTokenInfoQuery : IRequest<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
    {
        public string DiscoveryEndpoint { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
