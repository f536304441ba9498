/*
 * Carries the deployment Guid for a MediatR request whose reply is either a logs path string or an
 * ErrorMessage.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
namespace ValroVo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogsPath
{
    public record GetAppDeploymentLogsPathQuery : IRequest<OneOf<string, ErrorMessage>>
    {
        public GetAppDeploymentLogsPathQuery(Guid deploymentId)
        {
            DeploymentId = deploymentId;
        }

        public Guid DeploymentId { get; set; }
    }
}
