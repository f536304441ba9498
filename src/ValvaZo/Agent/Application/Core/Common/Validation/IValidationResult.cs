/*
 * Exposes a validation outcome: a validity flag and optional error details.
 */
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValvaZo.Agent.Application.Core.Common.Validation
{
    public interface IValidationResult
    {
        ErrorMessageWithDetails? Errors { get; }
        bool IsValid { get; }
    }
}
