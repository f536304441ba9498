/*
 * PATCH endpoint that takes a JSON object of string settings for one application. It answers 404
 * when the application name does not convert; otherwise it passes the dictionary to
 * UpdateSettingsByAppCommand and returns 204.
 */
using MediatR;

using Microsoft.AspNetCore.Mvc;

using ValroVo.Agent.Application.Core.Common.Commands.UpdateSettingsByApp;
using ValroVo.Agent.Domain.Core.Common.Extensions;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValroVo.Agent.Runtime.Agent.Common.Filters;

using ValvaZo.Agent.Runtime.Agent.Common.Controllers;

namespace ValroVo.Agent.Runtime.Agent.Common.Public.v1.Applications.Settings;

[PublicApi]
[Route("api/agent/v1/applications/{applicationName}/settings")]
public class UpdateSettingsController : AbstractController
{
    [UnitOfWork]
    [HttpPatch]
    [Consumes("application/json")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateAsync(
        [FromRoute] string applicationName,
        [FromBody] IDictionary<string, string> settings,
        CancellationToken cancellationToken)
    {
        // The name check runs before the body is used, so an unknown application never reaches the
        // handler, whatever the body holds.
        var app = applicationName.ToApplicationName();
        if (app is null)
        {
            return NotFound();
        }

        var request = new UpdateSettingsByAppCommand(app.Value, settings);

        await HandleAsync<Unit>(request, cancellationToken);
        return NoContent();
    }
}
