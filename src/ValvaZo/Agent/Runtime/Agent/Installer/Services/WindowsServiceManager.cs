using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using ValvaZo.Agent.Domain.Core.Agent.ValueObjects;

namespace ValvaZo.Agent.Runtime.Agent.Installer.Services
{
    public class WindowsServiceManager : IWindowsServiceManager
    {
        private readonly IWindowsCommandLine _commandLine;
        private readonly ILogger<WindowsServiceManager> _logger;
        public WindowsServiceManager(IWindowsCommandLine commandLine, ILogger<WindowsServiceManager> logger)
        {
            _commandLine = commandLine;
            _logger = logger;
        }

        public ServiceController Get()
        {
            // The service is matched by its exact name; null if it is not registered. The controllers
            // of the other services are disposed.
            var services = ServiceController.GetServices();
            var service = services.FirstOrDefault(x => x.ServiceName == AgentService.Name);
            foreach (var other in services.Where(x => x != service))
            {
                other.Dispose();
            }
            return service;
        }

        public ServiceController GetOrCreate(string binPath)
        {
            var startInfo = new ProcessStartInfo("sc.exe")
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false
            };
            startInfo.ArgumentList.Add("create");
            startInfo.ArgumentList.Add(AgentService.Name);
            // The path is quoted inside the argument, so the stored image path stays one path when
            // it has spaces.
            startInfo.ArgumentList.Add($"binpath=\"{binPath}\"");
            startInfo.ArgumentList.Add("start=auto");

            using (var process = Process.Start(startInfo))
            {
                process?.WaitForExit();
            }

            _logger.LogInformation("Linha de comando executada: {CmdLine}", $"sc.exe create {AgentService.Name} binpath=\"{binPath}\" start=auto");
            // Returns the service as looked up after sc.exe exits; throws if creation failed.
            var installed = Get() ?? throw new InvalidOperationException($"O Serviço {AgentService.Name} não foi registrado pelo sc.exe");
            _logger.LogInformation("O Serviço do ValvaZo foi registado com sucesso");
            return installed;
        }

        public void Delete()
        {
            // Deletion goes through the elevated command line; sc returns an error if the service
            // does not exist.
            _commandLine.Execute($"sc.exe delete {AgentService.Name}");
            _logger.LogInformation("O Serviço do ValvaZo foi apagado com sucesso");
        }
    }
}
