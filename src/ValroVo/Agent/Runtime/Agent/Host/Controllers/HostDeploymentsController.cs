/*
 * Serves read-only GET endpoints for Host deployments. Each action builds a query object and
 * passes it to the inherited HandleAsync. The listing returns the handler result as is. The two
 * per-deployment actions turn the handler response into either an Ok or a BadRequest result.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Application.Core.Common.Queries.GetAllDeployments;
using ValroVo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogs;
using ValroVo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogsPath;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;

namespace ValroVo.Agent.Runtime.Agent.Host.Controllers;

[InternalApi]
[Route("api/host/deployments")]
public class HostDeploymentsController : AbstractController
{
    /// <summary>
    /// Retorna todos os Deployment do Host disponíveis na aplicação
    /// </summary>
    [HttpGet]
    public async Task<IEnumerable<AppDeploymentResource>> GetAllAsync(
        CancellationToken cancellationToken)
    {
        // Setting Application to Host restricts the listing to Host deployments.
        var query = new GetAllDeploymentsQuery
        {
            Application = ApplicationName.Host
        };

        return await HandleAsync(query, cancellationToken);
    }

    [HttpGet("{id}/logs")]
    public async Task<IActionResult> GetLogsAsync(
        [FromRoute] Guid id,
        CancellationToken cancellationToken)
    {
        var query = new GetAppDeploymentLogsQuery(id);
        var response = await HandleAsync(query, cancellationToken);

        // Match routes each of the response's two outcomes to Ok or BadRequest, so the outcome
        // given to BadRequest reaches the client as a 400.
        return response.Match<IActionResult>(Ok, BadRequest);
    }

    [HttpGet("{id}/logs-path")]
    public async Task<IActionResult> GetLogsPathAsync(
        [FromRoute] Guid id,
        CancellationToken cancellationToken)
    {
        var query = new GetAppDeploymentLogsPathQuery(id);
        var response = await HandleAsync(query, cancellationToken);

        // This uses the same mapping as the logs action, applied to the path query.
        return response.Match<IActionResult>(Ok, BadRequest);
    }
}
