/*
 * Holds the outcome of a validation run: a validity flag and, on failure, the grouped error
 * details; Valid carries null errors.
 */
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValvaZo.Agent.Application.Core.Common.Validation;

public class ValidationResult : IValidationResult
{
    public ErrorMessageWithDetails? Errors { get; }
    public bool IsValid { get; }

    public ValidationResult(ErrorMessageWithDetails? errors, bool isValid)
    {
        Errors = errors;
        IsValid = isValid;
    }

    public static ValidationResult Valid = new (null, true);
}
