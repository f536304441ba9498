/*
 * Carries the API base URL that the handler checks.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetIsValidSecurityProviderAppBaseUrl
{
    public class GetIsValidSecurityProviderAppBaseUrlQuery : IRequest<OneOf<bool, ErrorMessage>>
    {
        public string ApiBaseUrl { get; set; }
    }
}
