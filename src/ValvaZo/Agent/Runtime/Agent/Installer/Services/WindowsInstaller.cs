/*
 * Detects, versions and installs the agent as a Windows service. Detection uses the service
 * manager's lookup and the service's registry ImagePath; the version is the ProductVersion of the
 * agent assembly in that folder. Installation runs in a fixed order: stop a running service,
 * create the folder and wipe it except for protected data, then fetch and deploy the latest patch
 * there. Last, it drops the old service registration, registers one for the new entrypoint and
 * starts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using ValroVo.Agent.Domain.Core;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.Agent.ValueObjects;

namespace ValvaZo.Agent.Runtime.Agent.Installer.Services
{
    public class WindowsInstaller : IWindowsInstaller
    {
        private readonly IUpdateManagerApi _updateManagerApi;
        private readonly IDeploymentManager _deploymentManager;
        private readonly IWindowsServiceManager _serviceManager;
        private readonly ILogger<WindowsInstaller> _logger;

        public WindowsInstaller(IUpdateManagerApi updateManagerApi, IDeploymentManager deploymentManager, IWindowsServiceManager serviceManager, ILogger<WindowsInstaller> logger)
        {
            _updateManagerApi = updateManagerApi;
            _deploymentManager = deploymentManager;
            _serviceManager = serviceManager;
            _logger = logger;
        }

        public bool IsInstalled()
        {
            // A missing service, registry key or ImagePath value gives a null path and therefore
            // false.
            return !string.IsNullOrWhiteSpace(GetInstalledPath());
        }

        public string GetInstalledPath()
        {
            using var service = _serviceManager.Get();
            if (service is null)
            {
                return null;
            }

            // The service's ImagePath value holds the executable path, quoted or not; its directory
            // is the install folder.
            using var key = Registry.LocalMachine.OpenSubKey($"SYSTEM\\CurrentControlSet\\services\\{service.ServiceName}");
            // Example: a quoted ImagePath of D:\apps\valrovo\run.exe loses its quotes and yields
            // D:\apps\valrovo; a null from the ?. chain gives a null directory.
            return Path.GetDirectoryName(((string)key?.GetValue("ImagePath"))?.Trim('"'));
        }

        /// <summary>
        /// Returns null when the service is not registered or the file named by
        /// AgentService.Assembly is absent from the install folder.
        /// </summary>
        public string GetInstalledVersion()
        {
            var installedDirectory = GetInstalledPath();

            if (installedDirectory is null)
            {
                return null;
            }

            var dllPath = Path.Combine(installedDirectory, AgentService.Assembly);

            if (File.Exists(dllPath))
            {
                return FileVersionInfo.GetVersionInfo(dllPath).ProductVersion;
            }

            return null;
        }

        /// <summary>
        /// Each step needs the one before it: the service is stopped so its running process does
        /// not hold files during cleanup, and the folder must exist before it is listed. Cleaning
        /// comes before deployment so freshly deployed files are not deleted.
        /// </summary>
        public async Task InstallAsync(string targetDirectory, CancellationToken cancellationToken)
        {
            EnsureServiceIsNotRunning();
            EnsureInstallationDirectoryExists(targetDirectory);
            CleanInstallationDirectory(targetDirectory);
            await DownloadAndInstallAsync(targetDirectory, cancellationToken);
        }

        /// <summary>
        /// WaitForStatus has no timeout, so a service that never reaches Stopped blocks
        /// installation. An unregistered service is only logged.
        /// </summary>
        private void EnsureServiceIsNotRunning()
        {
            using var service = _serviceManager.Get();

            if (service is not null && service.Status != ServiceControllerStatus.Stopped)
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped);
            }

            _logger.LogInformation("O serviço do agent foi parado e ele {Status}", service != null ? "Está registrado" : "Não esta registrado");
        }

        private void EnsureInstallationDirectoryExists(string targetDirectory)
        {
            Directory.CreateDirectory(targetDirectory);
        }

        /// <summary>
        /// Keeps every file under the top-level db, logs and deployments folders plus
        /// appsettings.Production.json at the root. Example: with T\db\a.sqlite, T\bin\x.dll,
        /// T\run.exe and T\appsettings.Production.json, the file loop deletes x.dll and run.exe,
        /// and the folder loop then removes T\bin.
        /// </summary>
        private void CleanInstallationDirectory(string targetDirectory)
        {
            // Files are listed recursively but folders only at the top level, so an unprotected
            // folder is removed whole by the recursive delete below.
            var currentFiles = Directory.GetFiles(targetDirectory, "*", SearchOption.AllDirectories);
            var currentDirectories = Directory.GetDirectories(targetDirectory, "*");
            var protectedDirectories = new[] { "db", "logs", "deployments" }.Select(x => Path.Combine(targetDirectory, x))
                .ToList();
            var protectedFiles = protectedDirectories.Where(Directory.Exists)
                .SelectMany(x => Directory.GetFiles(x, "*", SearchOption.AllDirectories)).ToList();

            protectedFiles.Add(Path.Combine(targetDirectory, "appsettings.Production.json"));

            foreach (var file in currentFiles)
            {
                // Matching is exact, case-sensitive string equality on paths built from the same
                // targetDirectory.
                if (!protectedFiles.Contains(file))
                {
                    File.Delete(file);
                }
            }

            foreach (var directory in currentDirectories)
            {
                if (!protectedDirectories.Contains(directory))
                {
                    Directory.Delete(directory, true);
                }
            }

            _logger.LogInformation("A pasta {TargetDirectory} foi limpa com sucesso para instalação", targetDirectory);
        }

        /// <summary>
        /// The patch supplies the version, entrypoint and download URL, and the deployment's
        /// WorkDirectory is the target folder. The old registration is deleted before GetOrCreate
        /// so the new service points at the freshly deployed entrypoint; the cancellation token
        /// reaches only the deployment step.
        /// </summary>
        private async Task DownloadAndInstallAsync(string targetDirectory, CancellationToken cancellationToken)
        {
            var patch = await _updateManagerApi.GetPatchAsync(ApplicationName.ValroVoAgent);
            var deployment = new AppDeployment(ApplicationName.ValroVoAgent, patch.Version, patch.Entrypoint)
            {
                WorkDirectory = targetDirectory
            };

            await _deploymentManager.DeployAsync(deployment, patch.DownloadUrl, cancellationToken);
            _serviceManager.Delete();

            using var service = _serviceManager.GetOrCreate(deployment.GetEntrypointFullPath());

            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running);
            _logger.LogInformation("A instalação foi concluída com sucesso na pasta {TargetDirectory} e o serviço {ServiceName} foi registrado e iniciado com sucesso", targetDirectory, service.ServiceName);
        }
    }
}
