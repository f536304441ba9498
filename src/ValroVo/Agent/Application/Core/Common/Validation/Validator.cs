/*
 * Runs a list of specification checks against an instance, each with its own error code, and
 * gathers the failures into one combined error under an outer code. Each message comes from the
 * localizer, looked up by its code. WithErrorCode should run before Validate, as the factory does,
 * because the outer code is otherwise left unset.
 */
using Microsoft.Extensions.Localization;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.Common.Validation;

/// <summary>
/// Validator is a class to execute rules configured to specific instance
/// </summary>
public class Validator<T> : IValidator<T>
{
    private readonly IStringLocalizer<Messages> _localizer;
    private readonly ICollection<ValidationItem<T>> _items;
        
    private string _errorCode;

    /// <summary>
    /// Cria uma instancia da classe
    /// </summary>
    public Validator(IStringLocalizer<Messages> localizer)
    {
        _localizer = localizer;
        _items = new List<ValidationItem<T>>();
    }

    /// <inheritdoc />
    public IValidator<T> WithErrorCode(string errorCode)
    {
        _errorCode = errorCode;
        // Returns itself, so setup calls can be chained.
        return this;
    }

    /// <inheritdoc />    
    public IValidator<T> AddSpecification(ISpecification<T> spec, string errorCode)
    {
        _items.Add(new ValidationItem<T> { Specification = spec, ErrorCode = errorCode });
        return this;
    }

    /// <inheritdoc />    
    public IValidationResult Validate(T instance)
    {
        var errors = new List<ErrorMessage>();

        // All items run even after a failure, so two failing specifications yield two details, in
        // the order they were added.
        foreach (var validation in _items)
        {
            // If specification not be aatisfied, instance is not valid
            if (!validation.Specification.IsSatisfiedBy(instance))
            {
                errors.Add(new ErrorMessage
                {
                    Code = validation.ErrorCode,
                    Message = _localizer.GetString(validation.ErrorCode!)!
                });
            }
        }

        if (!errors.Any())
        {
            // No failures returns the shared Valid instance, whose Errors is null.
            return ValidationResult.Valid;
        }

        // The outer code and its localized message head the combined error, and the single
        // failures go into Details.
        return new ValidationResult(new ErrorMessageWithDetails()
        {
            Code = _errorCode,
            Message = _localizer.GetString(_errorCode!)!,
            Details = errors
        }, false);
    }
}
