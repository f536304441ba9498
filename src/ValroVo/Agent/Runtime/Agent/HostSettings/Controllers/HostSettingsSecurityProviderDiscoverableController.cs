/*
 * Reads and saves discoverable security provider settings and returns ERP integration settings
 * under a separate route. Unlike the security-provider controller, each HandleAsync call here is
 * typed to a plain result with no ErrorMessage case, so every action only ever builds a success
 * response itself.
 */
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;
using ValroVo.Agent.Runtime.Agent.Common.Filters;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetErpIntegrationSettings;

namespace ValroVo.Agent.Runtime.Agent.HostSettings.Controllers;

[InternalApi]
[Route("api/host/settings/security-provider-discoverable")]
[ApiController]
public class HostSettingsSecurityProviderDiscoverableController : AbstractController
{
    [HttpGet]
    public async Task<IActionResult> GetAsync(CancellationToken cancellationToken)
    {
        ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableSettings.GetSecurityProviderDiscoverableSettingsQuery query = new();
        // The resource returned by HandleAsync is sent as the 200 body as is.
        SecurityProviderDiscoverableSettingsResource response = await HandleAsync<SecurityProviderDiscoverableSettingsResource>(query, cancellationToken);

        return Ok(response);
    }
    
    /// <summary>
    /// As with the other settings save, the change is wrapped in a unit of work.
    /// </summary>
    [UnitOfWork]
    [HttpPut]
    public async Task<IActionResult> SetAsync(
        [FromBody] SecurityProviderDiscoverableSettingsResource data,
        CancellationToken cancellationToken)
    {
        var command = new ValroVo.Agent.Application.Core.HostSettings.Commands.SetSecurityProviderDiscoverableSettings.SetSecurityProviderDiscoverableSettingsCommand(data);
        // MediatR's Unit marks a command with no return value, so the result is dropped and 204
        // follows.
        await HandleAsync<Unit>(command, cancellationToken);

        return NoContent();
    }

    
    /// <summary>
    /// The query arrives in the JSON body, hence POST for a read.
    /// </summary>
    [HttpPost("erp-integration-settings")]
    public async Task<IActionResult> GetErpIntegrationSettingsAsync(
        [FromBody] GetErpIntegrationSettingsQuery query,
        CancellationToken cancellationToken)
    {
        ErpIntegrationSettingsResponse response = await HandleAsync<ErpIntegrationSettingsResponse>(query, cancellationToken);

        return Ok(response);
    }
}
