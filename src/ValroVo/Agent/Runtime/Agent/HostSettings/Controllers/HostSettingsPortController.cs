/*
 * Serves the host application's port settings through a single internal GET endpoint that takes no
 * input.
 */
using Microsoft.AspNetCore.Mvc;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetHostPortSettings;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Runtime.Agent.HostSettings.Controllers;

[InternalApi]
[Route("api/host/settings/app-port")]
public class HostSettingsPortController : AbstractController
{
    [HttpGet]
    public async Task<IActionResult> GetHostPortSettingsAsync(CancellationToken cancellationToken)
    {
        var query = new GetHostPortSettingsQuery();

        var result = await HandleAsync(query, cancellationToken);

        // On success the port settings are returned with 200 OK, and the other branch's value goes
        // straight to BadRequest as a 400 body.
        return result.Match<IActionResult>(
            success => Ok(success),
            BadRequest);
    }
}
