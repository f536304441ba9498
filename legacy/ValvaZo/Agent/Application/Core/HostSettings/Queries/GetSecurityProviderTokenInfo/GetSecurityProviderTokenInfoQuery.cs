/*
 * Declares the MediatR query carrying the JWKS URL, the create-token URL and the credentials that
 * the token-info handler uses to request and inspect a security token.
 */
using MediatR;
using ValvaZo.Agent.Application.Core.Common;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderTokenInfo
{
    public record GetSecurityProviderTokenInfoQuery :
        IRequest<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
    {
        public string JwksUrl { get; set; }
        public string CreateTokenUrl { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Sent to the create-token endpoint; the handler keeps it out of its log entry.
        /// </summary>
        public string Password { get; set; }
    }
}
