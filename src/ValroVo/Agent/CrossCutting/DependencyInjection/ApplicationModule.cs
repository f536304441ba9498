/*
 * Registers the application layer's services: FluentValidation validators and MediatR handlers,
 * both found by scanning the assembly that holds DeleteSettingCommand, plus a validator factory
 * and a security provider API factory. The IValidatorFactory alias makes the factory register
 * under the ValvaZo interface, not the FluentValidation one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValroVo.Agent.Application.Core.Common.SecurityProvider;
using ValroVo.Agent.Application.Core.Common.Validation;
using ValroVo.Agent.Application.Core.Common.Commands.DeleteSetting;
using IValidatorFactory = ValvaZo.Agent.Application.Core.Common.Validation.IValidatorFactory;

namespace ValroVo.Agent.CrossCutting.DependencyInjection
{
    public static class ApplicationModule
    {
        /// <summary>
        /// Adiciona o módulo de Application em <see cref="services"/>
        /// </summary>
        /// <param name="services">The services.</param>
        /// <returns></returns>
        public static IServiceCollection AddApplicationModule(this IServiceCollection services)
        {
            // Every validator in that assembly is registered here, so a new validator placed there
            // needs no explicit line.
            services.AddValidatorsFromAssembly(typeof(DeleteSettingCommand).Assembly);
            // Scoped, so each scope gets its own factory.
            services.AddScoped<IValidatorFactory, ValidatorFactory>();
            services.AddSingleton<IValrelinSecurityProviderApiFactory, ValrelinSecurityProviderApiFactory>();

            services.AddMediatR(config =>
            {
                // Only handlers in this same assembly are discovered; a handler placed elsewhere
                // would not be registered.
                config.RegisterServicesFromAssembly(typeof(DeleteSettingCommand).Assembly);
            });

            return services;
        }
    }
}
