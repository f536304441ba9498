/*
 * Asks GetAppDeploymentLogsPathHandler for the logs path of the deployment with this id.
 */
using System;
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValvaZo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogsPath
{
    public record GetAppDeploymentLogsPathQuery(Guid DeploymentId) : IRequest<OneOf<string, ErrorMessage>>;
}
