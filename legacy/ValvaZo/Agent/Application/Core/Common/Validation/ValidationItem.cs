/*
 * Pairs a specification over T with the error code to report when that specification fails.
 */
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Application.Core.Common.Validation
{
    public class ValidationItem<T>
    {
        public string ErrorCode { get; set; }
        public ISpecification<T> Specification { get; set; }
    }
}
