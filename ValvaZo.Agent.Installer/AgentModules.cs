// The agent's own registrations (the static modules of ValroVo.Agent.CrossCutting.DependencyInjection) as modules of the installer's graph: the
// DomainModule that the Nandel ApplicationModule depends on and the HttpServicesModule InstallerModule
// depends on, named where those callers look for them.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nandel.Modules;
using ValroVo.Agent.CrossCutting.DependencyInjection;

namespace ValroVo.Agent.Domain.Core
{
    public class DomainModule : IModule
    {
        public void ConfigureServices(IServiceCollection services) => services.AddDomainModule();
    }
}

namespace ValroVo.Agent.Provider.HttpServices
{
    public class HttpServicesModule(IConfiguration configuration) : IModule, IHasStart
    {
        public void ConfigureServices(IServiceCollection services) => services.AddHttpServicesModule(configuration);

        public Task StartAsync(IServiceProvider services, CancellationToken cancellationToken)
        {
            CrossCutting.DependencyInjection.HttpServicesModule.StartHttpServicesModule(services, configuration);
            return Task.CompletedTask;
        }
    }
}
