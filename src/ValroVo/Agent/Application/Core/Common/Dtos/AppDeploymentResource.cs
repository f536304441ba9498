/*
 * Read model for one application deployment: its Guid, ApplicationName, work directory,
 * entrypoint, version and creation time.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Application.Core.Common.Dtos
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
