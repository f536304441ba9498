/*
 * Exposes host control endpoints under api/host/manager for starting, stopping and force-updating
 * the host and for reading its current deployment and port. Each action builds a command or query,
 * passes it to the inherited HandleAsync, and turns the OneOf result into an HTTP response. A
 * success maps to 204, 200 or 202 depending on the action, and an error message maps to 400.
 */
using Microsoft.AspNetCore.Mvc;
using OneOf;
using ValroVo.Agent.Application.Core.Host.Commands.StartHost;
using ValroVo.Agent.Application.Core.Host.Commands.StopHost;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;
using ValroVo.Agent.Runtime.Agent.Common.Filters;
using ValroVo.Agent.Application.Core.Host.Commands.UpdateHost;
using ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeploymentPort;
using ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeployment;

namespace ValroVo.Agent.Runtime.Agent.Host.Controllers;

[InternalApi]
[Route("api/host/manager")]
public class HostManagerController : AbstractController
{
    [HttpPost("start")]
    public async Task<IActionResult> StartAsync(Guid? deploymentId, CancellationToken cancellationToken)
    {
        var command = new StartHostCommand(deploymentId);

        var result = await HandleAsync(command, cancellationToken);

        // Match discards the success value and answers 204; on the second branch the error message
        // is handed to BadRequest and becomes the 400 body.
        return result.Match<IActionResult>(_ => NoContent(), BadRequest);
    }

    [HttpPost("stop")]
    public async Task<IActionResult> StopAsync(CancellationToken cancellationToken)
    {
        var command = new StopHostCommand();

        var result = await HandleAsync(command, cancellationToken);

        return result.Match<IActionResult>(_ => NoContent(), BadRequest);
    }

    [UnitOfWork]
    [HttpPost("force-update")]
    public async Task<IActionResult> UpdateAsync([FromBody] UpdateHostCommand command, CancellationToken cancellationToken)
    {
        await HandleAsync(command, cancellationToken);

        // The handler's result is not inspected, so this action answers 202 Accepted once
        // HandleAsync completes.
        return Accepted();
    }

    [HttpGet("current-deployment")]
    public async Task<IActionResult> GetCurrentDeploymentAsync(CancellationToken cancellationToken)
    {
        var query = new GetCurrentDeploymentQuery();

        OneOf<ValroVo.Agent.Application.Core.Common.Dtos.AppDeploymentResource,
                        ValvaZo.Agent.Application.Core.Common.Dtos.ErrorMessage>
            result = await HandleAsync(query, cancellationToken);

        return result.Match<IActionResult>((success) => Ok(success), BadRequest);
    }

    [HttpGet("current-deployment-port")]
    public async Task<IActionResult> GetCurrentDeploymentPortAsync(CancellationToken cancellationToken)
    {
        var query = new GetCurrentDeploymentPortQuery();

        // The port is a nullable int, and a null value still takes the success branch into Ok.
        OneOf<int?, ValvaZo.Agent.Application.Core.Common.Dtos.ErrorMessage> result =
            await HandleAsync(query, cancellationToken);

        return result.Match<IActionResult>((success) => Ok(success), BadRequest);
    }
}
