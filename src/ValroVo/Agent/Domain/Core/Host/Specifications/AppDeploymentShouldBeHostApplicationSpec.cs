using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.Host.Specifications;

public class AppDeploymentShouldBeHostApplicationSpec : ISpecification<AppDeployment>
{
    public bool IsSatisfiedBy(AppDeployment instance)
    {
        // A missing deployment (unknown id, none deployed yet) is not a Host deployment either.
        return instance?.Application == ApplicationName.ValroVo;
    }
}
