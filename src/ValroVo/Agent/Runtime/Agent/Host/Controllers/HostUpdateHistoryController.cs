/*
 * Serves the host's update history under api/host/update-history, with the root route returning
 * all entries and "latest" returning one. Both routes query with ApplicationName.Host and map
 * success to 200 and an error message to 400.
 */
using Microsoft.AspNetCore.Mvc;
using OneOf;
using ValroVo.Agent.Application.Core.Common.Queries.GetAllAppUpdateHistory;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Runtime.Agent.Host.Controllers;

[InternalApi]
[Route("api/host/update-history")]
public class HostUpdateHistoryController : AbstractController
{
    [HttpGet]
    public async Task<IActionResult> GetUpdatesHistory(CancellationToken cancellationToken)
    {
        // ApplicationName.Host scopes the history query to the host application.
        var query = new GetAllAppUpdateHistoryQuery(ApplicationName.Host);

        OneOf<IEnumerable<ValroVo.Agent.Application.Core.Common.Dtos.AppUpdateHistoryResource>,
                        ValvaZo.Agent.Application.Core.Common.Dtos.ErrorMessage> result =
            await HandleAsync(query, cancellationToken);

        // Match calls Ok with the whole collection on success or BadRequest with the error
        // message.
        return result.Match<IActionResult>(Ok, BadRequest);
    }

    [HttpGet("latest")]
    public async Task<IActionResult> GetLatestUpdateSearch(CancellationToken cancellationToken)
    {
        // This type comes from the latest-history namespace and yields a single entry.
        var query = new ValroVo.Agent.Application.Core.Common.Queries.GetLatestAppUpdateHistory.GetLatestAppUpdateHistoryQuery(ApplicationName.Host);

        // Unlike the root route, the success branch here is a single resource rather than a
        // collection.
        OneOf<ValroVo.Agent.Application.Core.Common.Dtos.AppUpdateHistoryResource, ValvaZo.Agent.Application.Core.Common.Dtos.ErrorMessage> result =
            await HandleAsync(query, cancellationToken);

        return result.Match<IActionResult>(Ok, BadRequest);
    }
}
