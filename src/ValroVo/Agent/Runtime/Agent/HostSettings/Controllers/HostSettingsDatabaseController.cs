/*
 * Exposes read, write and reachability-check endpoints for the host's database provider settings
 * under one internal route. Each action builds or receives a query or command, passes it to the
 * inherited HandleAsync with the request's cancellation token, and maps the two-branch result onto
 * an HTTP response.
 */
using Microsoft.AspNetCore.Mvc;
using ValroVo.Agent.Application.Core.HostSettings.Commands.SetDatabaseProviderSettings;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderIsAvailable;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderSettings;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;
using ValroVo.Agent.Runtime.Agent.Common.Filters;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Runtime.Agent.HostSettings.Controllers;

[InternalApi]
[Route("api/host/settings/database-provider")]
public class HostSettingsDatabaseController : AbstractController
{
    [HttpGet]
    public async Task<IActionResult> GetAsync(CancellationToken cancellationToken)
    {
        var query = new GetDatabaseProviderSettingsQuery();
        var result = await HandleAsync(query, cancellationToken);

        // The first branch sends the value back with 200 OK, and the other branch's value becomes
        // the body of a 400 response.
        return result.Match<IActionResult>(Ok, BadRequest);
    }

    [UnitOfWork]
    [HttpPut]
    public async Task<IActionResult> SetAsync([FromBody] DatabaseProviderSettingsResource databaseProviderSettingsResource,
        CancellationToken cancellationToken)
    {
        var command = new SetDatabaseProviderSettingsCommand(databaseProviderSettingsResource);
        var result = await HandleAsync(command, cancellationToken);

        // A successful write returns 204 with no body and discards the success value.
        return result.Match<IActionResult>(_ => NoContent(), BadRequest);
    }

    /// <summary>
    /// Unlike the other two actions, the query is not built here but bound directly from the JSON
    /// request body.
    /// </summary>
    [HttpPost("is-online")]
    public async Task<IActionResult> IsOnline([FromBody] GetDatabaseProviderIsAvailableQuery getDatabaseProviderIsAvailableQuery,
        CancellationToken cancellationToken)
    {
        var result = await HandleAsync(getDatabaseProviderIsAvailableQuery, cancellationToken);

        return result.Match<IActionResult>(Ok, BadRequest);
    }
}
