/*
 * Checks one instance against an ordered list of specifications, each paired with an error code,
 * and turns every unsatisfied one into an ErrorMessage whose text is looked up through the
 * localizer by that code. WithErrorCode and AddSpecification both return the same object, so a
 * caller builds state on one instance by chaining and ends with Validate. On failure, all the item
 * errors are wrapped under the top-level code set by WithErrorCode.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.CrossCutting.Core;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Application.Core.Common.Validation;
public class Validator<T> : IValidator<T>
{
    private readonly IStringLocalizer<Messages> _localizer;
    private readonly ICollection<ValidationItem<T>> _items;
    /// <summary>
    /// Stays null until WithErrorCode is called; Validate relies on it being set before any failure
    /// is reported.
    /// </summary>
    private string? _errorCode;

    public Validator(IStringLocalizer<Messages> localizer)
    {
        _localizer = localizer;
        _items = new List<ValidationItem<T>>();
    }

    public IValidator<T> WithErrorCode(string errorCode)
    {
        _errorCode = errorCode;
        return this;
    }

    public IValidator<T> AddSpecification(ISpecification<T> spec, string errorCode)
    {
        _items.Add(new ValidationItem<T>
        {
            ErrorCode = errorCode,
            Specification = spec,
        });

        return this;
    }

    public IValidationResult Validate(T instance)
    {
        List<ErrorMessage> errors = new List<ErrorMessage>();

        // Every specification is checked in the order it was added, with no stop at the first
        // failure, so callers see all problems at once.
        foreach (ValidationItem<T> validationItem in _items)
        {
            if (!validationItem.Specification.IsSatisfiedBy(instance))
            {
                ErrorMessage error = new()
                {
                    Code = validationItem.ErrorCode,
                    Message = _localizer.GetString(validationItem.ErrorCode)
                };

                errors.Add(error);
            }
        }

        if (!errors.Any())
        {
            // A run with no failures returns the shared Valid instance instead of allocating a new
            // result.
            return ValidationResult.Valid;
        }

        return new ValidationResult(new ErrorMessageWithDetails
        {
            Code = _errorCode,
            Message = _localizer.GetString(_errorCode!),
            Details = errors
        }, false);
    }
}
