/*
 * Serves HTTP endpoints under the security-provider settings route that read and save the
 * settings, return token info, and check an app base URL. Each action builds a query or command,
 * passes it with the request's cancellation token to the base controller's HandleAsync, and gets
 * back a OneOf holding either a result or an ErrorMessage. Match then turns the first case into a
 * success response and an ErrorMessage into a 400 Bad Request. The actions share no state.
 */
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderTokenInfo;
using Microsoft.AspNetCore.Mvc;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;
using ValroVo.Agent.Runtime.Agent.Common.Filters;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetIsValidSecurityProviderAppBaseUrl;

namespace ValroVo.Agent.Runtime.Agent.HostSettings.Controllers;

[InternalApi]
[Route("api/host/settings/security-provider")]
[ApiController]
public class HostSettingsSecurityProviderController : AbstractController
{
    [HttpGet]
    public async Task<IActionResult> GetAsync(CancellationToken cancellationToken)
    {
        // The query carries no input, so a default instance is enough to ask for the current
        // settings.
        ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderSettings.GetSecurityProviderSettingsQuery query = new();
        var result = await HandleAsync<OneOf.OneOf<SecurityProviderSettingsResource, ErrorMessage>>(query, cancellationToken);

        // Ok sends the settings resource as a 200 body, while BadRequest puts the ErrorMessage in
        // a 400 body.
        return result.Match<IActionResult>(
            Ok,
            BadRequest
        );
    }
    
    /// <summary>
    /// UnitOfWork wraps the save, so the settings are committed only when it succeeds.
    /// </summary>
    [UnitOfWork]
    [HttpPut]
    public async Task<IActionResult> SetAsync(
        [FromBody] SecurityProviderSettingsResource data,
        CancellationToken cancellationToken)
    {
        // The request body goes into the command unchanged.
        var command = new ValroVo.Agent.Application.Core.HostSettings.Commands.SetSecurityProviderSettings.SetSecurityProviderSettingsCommand(data);
        var result = await HandleAsync<OneOf.OneOf<bool, ErrorMessage>>(command, cancellationToken);

        // The bool is ignored, so any success case, even false, answers 204 with no body.
        return result.Match<IActionResult>(
            success => NoContent(),
            BadRequest
        );
    }
    
    /// <summary>
    /// The JSON body binds straight to the query object, which is why this read uses POST.
    /// </summary>
    [HttpPost("token-info")]
    public async Task<IActionResult> GetTokenInfoAsync(
        [FromBody] GetSecurityProviderTokenInfoQuery query,
        CancellationToken cancellationToken)
    {
        var result = await HandleAsync<OneOf.OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>(query, cancellationToken);

        return result.Match<IActionResult>(
            Ok,
            BadRequest
        );
    }
    
    
    [HttpPost("check-api-base")]
    public async Task<IActionResult> CheckBaseApiIsValid(
        [FromBody] GetIsValidSecurityProviderAppBaseUrlQuery query,
        CancellationToken cancellationToken)
    {
        var result = await HandleAsync<OneOf.OneOf<bool, ErrorMessage>>(query, cancellationToken);

        // Here the bool is returned as the 200 body, so a false check still gives 200 with false
        // rather than 400.
        return result.Match<IActionResult>(
            success => Ok(success),
            BadRequest
        );
    }
}
