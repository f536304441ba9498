/*
 * PUT endpoint that takes a JSON object of string settings for one application. It answers 404
 * when the application name does not convert; otherwise it passes the whole dictionary to
 * UpdateAllSettingsByAppCommand and returns 204.
 */
using MediatR;

using Microsoft.AspNetCore.Mvc;

using ValroVo.Agent.Application.Core.Common.Commands.UpdateAllSettingsByApp;
using ValroVo.Agent.Domain.Core.Common.Extensions;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValroVo.Agent.Runtime.Agent.Common.Filters;

using ValvaZo.Agent.Runtime.Agent.Common.Controllers;

namespace ValroVo.Agent.Runtime.Agent.Common.Public.v1.Applications.Settings;

[PublicApi]
[Route("api/agent/v1/applications/{applicationName}/settings")]
public class UpdateAllSettingsController : AbstractController
{
    /// <summary>
    /// Changes are saved only when the handler returns without an unhandled exception and the
    /// action produces its 204 result.
    /// </summary>
    [UnitOfWork]
    [HttpPut]
    [Consumes("application/json")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateAsync(
        [FromRoute] string applicationName,
        [FromBody] IDictionary<string, string> settings,
        CancellationToken cancellationToken)
    {
        var app = applicationName.ToApplicationName();
        if (app is null)
        {
            return NotFound();
        }

        var request = new UpdateAllSettingsByAppCommand(app.Value, settings);

        await HandleAsync<Unit>(request, cancellationToken);
        return NoContent();
    }
}
