using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.Host.Specifications;

public class AppDeploymentShouldBeHostApplicationSpec : ISpecification<AppDeployment>
{
    public bool IsSatisfiedBy(AppDeployment instance)
    {
        return instance.Application == ApplicationName.ValroVo;
    }
}
