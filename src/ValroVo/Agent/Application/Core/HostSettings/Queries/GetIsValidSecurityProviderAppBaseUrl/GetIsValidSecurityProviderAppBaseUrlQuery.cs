/*
 * Request carrying the base URL to test, answered with a validity flag or an error.
 */
namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetIsValidSecurityProviderAppBaseUrl;

using MediatR;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using OneOf;

public class GetIsValidSecurityProviderAppBaseUrlQuery 
    : IRequest<OneOf<bool, ErrorMessage>>
{
    public string ApiBaseUrl { get; set; } = default!;
}
