/*
 * Pairs an error code with a specification over values of type T.
 */
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Application.Core.Common.Validation;

public class ValidationItem<T>
{
    public string ErrorCode { get; set; }
    public ISpecification<T> Specification { get; set; }
}
