/*
 * Contract for running a single command line through the Windows shell.
 */
namespace ValvaZo.Agent.Runtime.Agent.Installer.Services
{
    public interface IWindowsCommandLine
    {
        void Execute(string command);
    }
}
