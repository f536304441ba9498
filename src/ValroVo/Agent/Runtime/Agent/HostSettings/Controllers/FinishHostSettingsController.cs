/*
 * Exposes an HTTP POST endpoint that ends a host settings session. The request body is wrapped in
 * a command and handed to the shared handler from AbstractController, and the typed result is
 * returned with status 200.
 */
using Microsoft.AspNetCore.Mvc;
using ValroVo.Agent.Application.Core.HostSettings.Commands.FinishHostSettings;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using ValvaZo.Agent.Runtime.Agent.Common.Controllers;

namespace ValroVo.Agent.Runtime.Agent.HostSettings.Controllers;

[InternalApi]
[Route("api/host/settings/finish")]
public class FinishHostSettingsController : AbstractController
{
	/// <summary>
	/// Finalizar uma sessão.
	/// </summary>
	/// <param name="data">Objeto com informações da sessão.</param>
	[HttpPost]
	[Consumes(typeof(FinishHostSettingsRequest), "application/json")]
	[ProducesResponseType(typeof(FinishHostSettingsResponse), 200)]
	[ProducesResponseType(400)]
	public async Task<IActionResult> FinishAsync([FromBody] FinishHostSettingsRequest data, CancellationToken cancellationToken)
	{
		// The body is passed into the command as a whole, with no mapping here.
		var request = new FinishHostSettingsCommand(data);

		// Any validation or business failure is raised inside the handler, not in this method.
		var response = await HandleAsync<FinishHostSettingsResponse>(request, cancellationToken);

		return Ok(response);
	}
}
