/*
 * Holds one entry of an application's update history: its id, optional deployment id, application,
 * version and creation time.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Application.Core.Common.Dtos
{
    public record AppUpdateHistoryResource
    {
        public Guid Id { get; set; }

        public Guid? DeploymentId { get; set; }

        public ApplicationName Application { get; set; }

        public string CurrentVersion { get; set; }

        public DateTime CreatedAt { get; set; }
    }
}
