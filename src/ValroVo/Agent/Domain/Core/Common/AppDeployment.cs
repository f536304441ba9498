/*
 * Describes one deployed application version. Each instance gets a new Id and a UTC creation time.
 * The constructors leave WorkDirectory unset, and it is later combined with Entrypoint to find the
 * program.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core;

namespace ValroVo.Agent.Domain.Core.Common;

public class AppDeployment
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public ApplicationName Application { get; set; }
    public string Version { get; set; }
    public string WorkDirectory { get; set; }
    public string Entrypoint { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public AppDeployment()
    {
    }

    public AppDeployment(ApplicationName application, string version, string entrypoint)
        : this()
    {
        Application = application;
        Version = version;
        Entrypoint = entrypoint;
    }

    public override string ToString()
        => $"{Application}@{Version}//{Id}";

    /// <summary>
    /// Path.Combine returns Entrypoint unchanged when Entrypoint is an absolute path.
    /// </summary>
    public string GetEntrypointFullPath()
        => Path.Combine(WorkDirectory, Entrypoint);
}
