/*
 * Reports facts about the running agent instance over HTTP under api/instance: each value has its
 * own GET subroute reading from AgentInstance, and the root GET gathers all four into one JSON
 * object.
 */
using Microsoft.AspNetCore.Mvc;
using ValroVo.Agent.Runtime.Agent.Common.ApiDescription;
using System;
using ValvaZo.Agent.Domain.Core;

namespace ValvaZo.Agent.Runtime.Agent.Common.Controllers
{
    [InternalApi]
    [Route("api/instance")]
    public class InstanceController: AbstractController
    {
        [HttpGet]
        public IActionResult GetAll()
        {
            // The action methods are called directly as plain methods here, so GetAll reads the
            // same AgentInstance values without going through routing again.
            var workDir = WorkDirectory();
            var id = InstallationId();
            var platform = Platform();
            var version = Version();

            // The anonymous object's property names are taken from these local variable names, so
            // renaming a variable changes the JSON keys clients receive.
            var agent = new
            {
                workDir,
                id,
                platform,
                version
            };

            return Ok(agent);
        }

        [HttpGet("work-directory")]
        public string WorkDirectory()
        {
            return AgentInstance.WorkDirectory;
        }

        [HttpGet("installation-id")]
        public Guid InstallationId()
        {
            return AgentInstance.InstallationId;
        }

        [HttpGet("platform")]
        public int Platform()
        {
            return AgentInstance.Platform;
        }

        [HttpGet("version")]
        public string Version()
        {
            return AgentInstance.Version;
        }
    }
}
