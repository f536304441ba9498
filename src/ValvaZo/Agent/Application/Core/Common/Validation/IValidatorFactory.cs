/*
 * Creates a validator for a given type, starting from an error code.
 */
namespace ValvaZo.Agent.Application.Core.Common.Validation
{
    public interface IValidatorFactory
    {
        IValidator<T> New<T>(string errorCode);
    }
}
