using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Validation;

/// <summary>
/// Represent the "result" of validation operations
/// </summary>
public class ValidationResult : ValvaZo.Agent.Application.Core.Common.Validation.IValidationResult
{
    /// <summary>
    /// Represents a valid result
    /// </summary>
    public static readonly ValidationResult Valid = new (null, true);

    /// <summary>
    /// Cria uma instancia da classe
    /// </summary>
    public ValidationResult(ErrorMessageWithDetails? errors, bool isValid)
    {
        // Callers read Errors only when IsValid is false; the shared Valid instance keeps Errors
        // null.
        Errors = errors;
        IsValid = isValid;
    }

    /// <summary>
    /// The validation Errors
    /// </summary>
    public ErrorMessageWithDetails? Errors { get; }
    
    /// <summary>
    /// If the instance is valid, The Error property must always be null
    /// </summary>
    public bool IsValid { get; }
}
