/*
 * Internal POST endpoint that sends an UpdateHostCommand built with true to the shared handler,
 * returning 200 with the id it yields or 204 when it yields none.
 */
using Microsoft.AspNetCore.Mvc;

using ValroVo.Agent.Application.Core.Host.Commands.UpdateHost;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValroVo.Agent.Runtime.Agent.Common.Filters;

using ValvaZo.Agent.Runtime.Agent.Common.Controllers;

namespace ValroVo.Agent.Runtime.Agent.Common.Controllers;

[InternalApi]
[Route("api/update-manager")]
public class UpdateManagerController : AbstractController
{
    [UnitOfWork]
    [HttpPost("search")]
    public async Task<IActionResult> SearchUpdate(CancellationToken cancellationToken)
    {
        UpdateHostCommand request = new(true);
        Guid? id = await HandleAsync<Guid?>(request, cancellationToken);
        if (!id.HasValue)
        {
            // 204 is still within the 200–299 range the unit-of-work filter checks, so tracked
            // changes are saved here too.
            return NoContent();
        }

        return Ok(id.Value);
    }
}
