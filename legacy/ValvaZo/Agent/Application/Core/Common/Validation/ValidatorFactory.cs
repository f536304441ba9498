/*
 * Creates a Validator<T> for a caller, taking it from the service provider or constructing one
 * with its dependencies injected, and sets its top-level error code.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace ValvaZo.Agent.Application.Core.Common.Validation;

public class ValidatorFactory : IValidatorFactory
{
    private readonly IServiceProvider _services;

    public ValidatorFactory(IServiceProvider services)
    {
        _services = services;
    }

    public IValidator<T> New<T>(string errorCode)
    {
        return ActivatorUtilities.GetServiceOrCreateInstance<Validator<T>>(_services)
            .WithErrorCode(errorCode);
    }
}
