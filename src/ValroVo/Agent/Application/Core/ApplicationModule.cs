/*
 * Registers the application layer's services into the DI container after DomainModule. It
 * registers this assembly's FluentValidation validators and MediatR handlers, the validator
 * factory and the security provider API factory.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Nandel.Modules;
using System.Diagnostics.CodeAnalysis;
using ValroVo.Agent.Application.Core.Common.SecurityProvider;
using ValroVo.Agent.Domain.Core;

namespace ValroVo.Agent.Application.Core
{
    [ExcludeFromCodeCoverage]
    [DependsOn(typeof(DomainModule))]
    public class ApplicationModule : IModule<IServiceCollection>
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // Validators are scoped, which matches the scoped validator factory that uses them.
            services.AddValidatorsFromAssembly(typeof(ApplicationModule).Assembly, ServiceLifetime.Scoped);

            // The interface comes from the ValvaZo namespace but the implementation comes from
            // ValroVo, so both types are fully qualified to tell them apart.
            services
                .AddScoped<ValvaZo.Agent.Application.Core.Common.Validation.IValidatorFactory, ValroVo.Agent.Application.Core.Common.Validation.ValidatorFactory>();

            // A singleton is enough because the factory keeps only static settings and creates a
            // new client on each call.
            services
                .AddSingleton<IValrelinSecurityProviderApiFactory, ValrelinSecurityProviderApiFactory>();

            // Scanning this assembly registers every request handler it contains, including the
            // query handlers here.
            services
                .AddMediatR(config =>
                {
                    config.RegisterServicesFromAssembly(typeof(ApplicationModule).Assembly);
                });
        }
    }
}
