/*
 * Contract for looking up, registering and removing the agent's Windows service.
 */
using System.ServiceProcess;

namespace ValvaZo.Agent.Runtime.Agent.Installer.Services
{
    public interface IWindowsServiceManager
    {
        ServiceController Get();
        ServiceController GetOrCreate(string binPath);
        void Delete();
    }
}
