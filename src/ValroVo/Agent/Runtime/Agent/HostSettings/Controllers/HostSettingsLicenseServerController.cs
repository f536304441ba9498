/*
 * Offers one internal POST endpoint that checks whether a license server, described by settings in
 * the JSON body, can be reached.
 */
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerIsAvailable;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;

namespace ValroVo.Agent.Runtime.Agent.HostSettings.Controllers;

[InternalApi]
[Route("api/host/settings/license-server")]
public class HostSettingsLicenseServerController : AbstractController
{
    [HttpPost("is-online")]
    [Consumes(typeof(LicenseServerSettingsResource), "application/json")]
    public async Task<IActionResult> HostLicenseServerSettingsIsOnline([FromBody] LicenseServerSettingsResource settings,
        CancellationToken cancellationToken)
    {
        var query = new GetLicenseServerIsAvailableQuery(settings);
        var result = await HandleAsync(query, cancellationToken);

        // Unlike the sibling controllers, the result is not split with Match: the whole result is
        // serialized with 200 OK, so callers must read the outcome from the payload.
        return Ok(result);
    }
}
