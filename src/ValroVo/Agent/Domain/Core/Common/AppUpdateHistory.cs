/*
 * Records which version of an application is current, optionally linked to a deployment id, with a
 * fresh Id and UTC timestamp.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core;

namespace ValroVo.Agent.Domain.Core.Common;

public class AppUpdateHistory
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid? DeploymentId { get; set; }
    public ApplicationName Application { get; set; }
    public string CurrentVersion { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public AppUpdateHistory()
    {
    }

    /// <summary>
    /// Property initializers run for this constructor too, so Id and CreatedAt are set even though
    /// it doesn't chain to this().
    /// </summary>
    public AppUpdateHistory(ApplicationName application, string currentVersion, Guid? deploymentId = null)
    {
        Application = application;
        CurrentVersion = currentVersion;
        DeploymentId = deploymentId;
    }
}
