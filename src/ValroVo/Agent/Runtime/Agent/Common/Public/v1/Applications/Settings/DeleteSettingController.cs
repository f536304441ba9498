/*
 * DELETE endpoint for one setting of an application. An application name that does not convert
 * gets 404 without reaching the handler; otherwise a DeleteSettingCommand with the converted name
 * and the setting key is sent, and 204 is returned.
 */
using MediatR;

using Microsoft.AspNetCore.Mvc;

using ValroVo.Agent.Application.Core.Common.Commands.DeleteSetting;
using ValroVo.Agent.Domain.Core.Common.Extensions;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValroVo.Agent.Runtime.Agent.Common.Filters;

using ValvaZo.Agent.Runtime.Agent.Common.Controllers;

namespace ValroVo.Agent.Runtime.Agent.Common.Public.v1.Applications.Settings;

[PublicApi]
[Route("api/agent/v1/applications/{applicationName}/settings/{settingKey}")]
public class DeleteSettingController : AbstractController
{
    [UnitOfWork]
    [HttpDelete]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteAsync(
        [FromRoute] string applicationName,
        [FromRoute] string settingKey,
        CancellationToken cancellationToken)
    {
        var app = applicationName.ToApplicationName();
        if (app is null)
        {
            return NotFound();
        }

        var request = new DeleteSettingCommand(app.Value, settingKey);

        // The Unit result carries nothing. Because 204 is a success status, the unit-of-work
        // filter then saves tracked changes, while an exception thrown by the handler skips the
        // save.
        await HandleAsync<Unit>(request, cancellationToken);
        return NoContent();
    }
}
