/*
 * Runs a command line through cmd.exe /C in a hidden window, asking the shell to start it
 * elevated. It blocks until cmd.exe exits and then logs the command text.
 */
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
            using var process = new Process();

            process.StartInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "cmd.exe",
                Arguments = $"/C {command}",
                Verb = "runas",
                // The runas verb takes effect only through the shell.
                UseShellExecute = true
            };

            // If the user declines the elevation prompt, Start throws a Win32Exception and the
            // command is not logged.
            process.Start();
            // Because this blocks, callers can rely on the command having finished, for example a
            // service deletion before the service is recreated.
            process.WaitForExit();
            _logger.LogInformation("Linha de comando executada: {CmdLine}", command);
        }
    }
}
