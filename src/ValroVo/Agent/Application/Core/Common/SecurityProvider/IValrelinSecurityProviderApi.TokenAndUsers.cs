/*
 * Declares two Refit HTTP calls: a POST to the root that creates a token, and a GET that fetches
 * users.
 */
using Refit;

namespace ValroVo.Agent.Application.Core.Common.SecurityProvider;

public partial interface IValrelinSecurityProviderApi
{
    [Post("/")]
    Task<ApiResponse<CreateTokenResponse>> CreateTokenAsync([Body] CreateTokenRequest body, CancellationToken cancellationToken);
    [Get("")]
    Task<IApiResponse> GetUsersAsync();
}
