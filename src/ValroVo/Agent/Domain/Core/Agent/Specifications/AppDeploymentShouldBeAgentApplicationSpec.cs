/*
 * Specification that accepts a deployment only when its Application is ValroVoAgent, so ValroVo
 * (alias Host) deployments fail it.
 */
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.Agent.Specifications;

public class AppDeploymentShouldBeAgentApplicationSpec : ISpecification<AppDeployment>
{
	public bool IsSatisfiedBy(AppDeployment instance)
	{
		return instance.Application == ApplicationName.ValroVoAgent;
	}
}
