using Microsoft.Extensions.DependencyInjection;
using ValvaZo.Agent.Application.Core.Common.Validation;

namespace ValroVo.Agent.Application.Core.Common.Validation;

/// <summary>
/// Default implementatoin from <see cref="ValvaZo.Agent.Application.Core.Common.Validation.IValidatorFactory"/>
/// </summary>
public class ValidatorFactory : IValidatorFactory
{
    private readonly IServiceProvider _services;

    /// <summary>
    /// Cria uma instancia da classe
    /// </summary>
    public ValidatorFactory(IServiceProvider services)
    {
        _services = services;
    }

    /// <inheritdoc />
    public IValidator<T> New<T>(string errorCode)
    {
        // A registered Validator<T> is used if there is one; otherwise a new one is built with its
        // constructor dependencies resolved from the provider.
        var validator = ActivatorUtilities.GetServiceOrCreateInstance<Validator<T>>(_services);
        // The error code is set before the validator is returned, so every validator from the
        // factory has an outer code.
        return validator.WithErrorCode(errorCode);
    }
}
