using ValroVo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.Host.Services;

/// <summary>
/// This class is responsible to manage the Server commands
/// </summary>
public interface IHostManager
{
	/// <summary>
	/// Return the current running deploy
	/// </summary>
	AppDeployment? CurrentDeploy { get; }
    
	/// <summary>
	/// Return the current port the Host is running over
	/// </summary>
	public int? ListeningPort { get; }

	/// <summary>
	/// Flag indicating if the host is online
	/// </summary>
	public bool IsOnline { get; }

	/// <summary>
	/// Starts the host
	/// </summary>
	/// <param name="deployment">An object containing app and deploy information</param>
	/// <param name="cancellationToken"></param>
	Task StartAsync(AppDeployment deployment, CancellationToken cancellationToken);

	/// <summary>
	/// Stops the host
	/// </summary>
	/// <param name="cancellationToken"></param>
	Task StopAsync(CancellationToken cancellationToken);

	/// <summary>
	/// Restarts the host
	/// </summary>
	/// <param name="cancellationToken"></param>
	Task RestartAsync(CancellationToken cancellationToken);
}
