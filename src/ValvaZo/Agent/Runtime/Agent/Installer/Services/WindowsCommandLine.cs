using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace ValvaZo.Agent.Runtime.Agent.Installer.Services
{
    public class WindowsCommandLine : IWindowsCommandLine
    {
        private readonly ILogger<WindowsCommandLine> _logger;

        public WindowsCommandLine(ILogger<WindowsCommandLine> logger)
        {
            _logger = logger;
        }

        public void Execute(string command)
        {
            using var setup = new Process();

            setup.StartInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "cmd.exe",
                Arguments = $"/C {command}",
                Verb = "runas",
                // The runas verb takes effect only through the shell.
                UseShellExecute = true
            };

            setup.Start();
            // Blocks until the shell exits, so callers can rely on the command having finished.
            setup.WaitForExit();
            _logger.LogInformation("Linha de comando executada: {CmdLine}", command);
        }
    }
}
