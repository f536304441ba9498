/*
 * Persistence for deployments, offering add, delete, lookup by id or by latest per application,
 * and queries with an expression predicate. UpdateManager filters through GetAllAsync and orders
 * the results by CreatedAt itself.
 */
using System.Linq.Expressions;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.Common.Repositories;

public interface IDeploymentRepository
{
	Task AddAsync(AppDeployment instance, CancellationToken cancellationToken);
	
	Task DeleteAsync(AppDeployment instance, CancellationToken cancellationToken);

	Task<AppDeployment?> GetByIdAsync(Guid id, CancellationToken cancellationToken);

	Task<AppDeployment?> GetLatestByApplicationAsync(ApplicationName applicationName, CancellationToken cancellationToken);

	Task<IEnumerable<AppDeployment>> GetAllAsync(Expression<Func<AppDeployment, bool>> predicate, CancellationToken cancellationToken);
}
