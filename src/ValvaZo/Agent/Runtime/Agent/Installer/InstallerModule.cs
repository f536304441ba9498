/*
 * Registers the installer's services: the Windows command, service and installer helpers and the
 * main window as singletons, an in-memory data context, and localization. The modules named in
 * DependsOn are set up with it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Nandel.Modules;
using ValroVo.Agent.Application.Core;
using ValroVo.Agent.Provider.HttpServices;
using ValroVo.Agent.Provider.EntityFramework;
using ValroVo.Agent.Provider.EntityFramework.Sqlite;
using ValvaZo.Agent.Runtime.Agent.Installer.Services;
using ValvaZo.Agent.Runtime.Agent.Installer.UserInterface;

namespace ValvaZo.Agent.Runtime.Agent.Installer;

[DependsOn(typeof(ApplicationModule), typeof(HttpServicesModule))]
public class InstallerModule : IModule
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IWindowsInstaller, WindowsInstaller>();
        services.AddSingleton<IWindowsServiceManager, WindowsServiceManager>();
        services.AddSingleton<IWindowsCommandLine, WindowsCommandLine>();
        services.AddSingleton<MainWindow>();

        // The context is exposed as AbstractDbContext but backed by the EF Core in-memory provider
        // under the name "InMemoryDb", so nothing is written to disk; the context and its options
        // are both scoped.
        services.AddDbContext<AbstractDbContext, SqliteDbContext>(options => options.UseInMemoryDatabase("InMemoryDb"),
            ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        services.AddLocalization(options => options.ResourcesPath = string.Empty);
    }
}
