/*
 * Defines a chainable validator that collects specifications, each with its own error code, and
 * checks an instance against them.
 */
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Application.Core.Common.Validation
{
    public interface IValidator<T>
    {
        IValidator<T> WithErrorCode(string errorCode);
        IValidator<T> AddSpecification(ISpecification<T> spec, string errorCode);
        IValidationResult Validate(T instance);
    }
}
