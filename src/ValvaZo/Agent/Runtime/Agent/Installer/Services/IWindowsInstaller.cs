/*
 * Contract for detecting the installed agent service, reading its folder and version, and
 * installing it into a folder.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ValvaZo.Agent.Runtime.Agent.Installer.Services
{
    public interface IWindowsInstaller
    {
        bool IsInstalled();
        string GetInstalledPath();
        string GetInstalledVersion();
        Task InstallAsync(string targetDirectory, CancellationToken cancellationToken);
    }
}
