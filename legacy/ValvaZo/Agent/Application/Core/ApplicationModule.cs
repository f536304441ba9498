/*
 * Registers the application layer's services when the module system configures the container, and
 * declares a dependency on the domain module. The validator factory gets one instance per scope,
 * the security provider API factory gets a single shared instance, and MediatR handlers are taken
 * from this assembly.
 */
using System.Reflection;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Nandel.Modules;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.SecurityProvider;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Application.Core.Host.Queries.GetCurrentDeployment;
using ValvaZo.Agent.Domain.Core;

namespace ValvaZo.Agent.Application.Core
{
    [DependsOn(typeof(DomainModule))]
    public class ApplicationModule : IModule
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services
                .AddScoped<IValidatorFactory, ValidatorFactory>()
                .AddSingleton<IValrelinSecurityProviderApiFactory, ValrelinSecurityProviderApiFactory>();
            services.AddMediatR(typeof(ApplicationModule).Assembly);
        }
    }
}
