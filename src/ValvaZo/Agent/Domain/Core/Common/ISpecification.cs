/*
 * Predicate contract whose contravariant T lets a specification for a base type serve derived
 * types.
 */
namespace ValvaZo.Agent.Domain.Core.Common;

public interface ISpecification<in T>
{
	bool IsSatisfiedBy(T instance);
}
