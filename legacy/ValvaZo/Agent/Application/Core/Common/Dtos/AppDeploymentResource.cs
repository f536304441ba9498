/*
 * Carries one deployment record out of the query layer; GetAllDeploymentsHandler fills it by
 * Mapster adaptation from each stored deployment.
 */
using System;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Application.Core.Common.Dtos
{
    public record AppDeploymentResource
    {
        public Guid Id { get; set; }
        public ApplicationName Application { get; set; }
        public string WorkDirectory { get; set; }
        public string Entrypoint { get; set; }
        public string Version { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
