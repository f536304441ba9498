/*
 * Looks for a newer host version, deploys it if one exists and can then start the host on it. The
 * handler asks the update manager to find and deploy in one call. It returns the new deployment's
 * id, or null when no newer version was found.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ValvaZo.Agent.Domain.Core;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValroVo.Agent.Domain.Core.Host.Services;
namespace ValroVo.Agent.Application.Core.Host.Commands.UpdateHost;

/// <summary>
///     Command to fetch updates for ValroVo Host Application
/// </summary>
/// <param name="RestartWithNewVersion">Restart app using the updated version</param>
public record UpdateHostCommand(bool RestartWithNewVersion) : IRequest<Guid?>;

/// <summary>
///     Job to fetch and apply ValroVo updates, if it is available to system
/// </summary>
public class UpdateHostHandler : IRequestHandler<UpdateHostCommand, Guid?>
{
    private readonly IUpdateManager _updateManager;
    private readonly IHostManager _hostManager;
    private readonly ILogger<UpdateHostHandler> _logger;

    public UpdateHostHandler(IUpdateManager updateManager,
        IHostManager hostManager,
        ILogger<UpdateHostHandler> logger)
    {
        _updateManager = updateManager;
        _hostManager = hostManager;
        _logger = logger;
    }

    public async Task<Guid?> Handle(UpdateHostCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Comando de busca de atualizações do Host");
        var updatedDeployment = await _updateManager.FindAndDeployAsync(ApplicationName.Host, cancellationToken);

        // Null is the only outcome that returns null; once a deployment exists, its id is returned
        // whether or not a restart follows.
        if (updatedDeployment == null)
        {
            _logger.LogInformation("Não foi encontrada uma versão mais recente do ValroVo");
            return null;
        }

        _logger.LogInformation("Aplicação {Application} atualizada para a versão {@Version}",
            updatedDeployment.Application.ToString(), updatedDeployment.Version);

        if (!request.RestartWithNewVersion)
            return updatedDeployment.Id;

        // Only reached when RestartWithNewVersion is true, and the start is awaited before the id
        // is returned, so a failure to start surfaces as an exception instead of an id.
        await _hostManager.StartAsync(updatedDeployment, cancellationToken);
        return updatedDeployment.Id;
    }
}
