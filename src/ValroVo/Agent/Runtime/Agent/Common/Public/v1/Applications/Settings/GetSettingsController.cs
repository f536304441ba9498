/*
 * Read-only GET endpoint that returns an application's settings as a JSON object of string keys
 * and values, or 404 when the route name does not convert to an application name.
 */
using Microsoft.AspNetCore.Mvc;

using ValroVo.Agent.Application.Core.Common.Queries.GetAllSettingsByApp;
using ValroVo.Agent.Domain.Core.Common.Extensions;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;

using ValvaZo.Agent.Runtime.Agent.Common.Controllers;

namespace ValroVo.Agent.Runtime.Agent.Common.Public.v1.Applications.Settings;

[PublicApi]
[Route("api/agent/v1/applications/{applicationName}/settings")]
public class GetSettingsController : AbstractController
{
    /// <summary>
    /// This action has no unit-of-work filter, so nothing the query tracks is saved.
    /// </summary>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(IDictionary<string, string>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetAsync([FromRoute] string applicationName, CancellationToken cancellationToken)
    {
        var app = applicationName.ToApplicationName();
        if (app is null)
        {
            return NotFound();
        }

        var request = new GetAllSettingsByAppQuery(app.Value);
        var response = await HandleAsync<IDictionary<string, string>>(request, cancellationToken);
        return Ok(response);
    }
}
