/*
 * Answers the port query by reading the host manager's listening port when the host is online. The
 * result is a nullable int, so an offline host comes back as success with a null port rather than
 * as an ErrorMessage.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Host.Services;

namespace ValvaZo.Agent.Application.Core.Host.Queries.GetCurrentDeploymentPort
{
    public class GetCurrentDeploymentPortHandler : IRequestHandler<GetCurrentDeploymentPortQuery, OneOf<int?, ErrorMessage>>
    {
        private readonly IHostManager _hostManager;
        private readonly ILogger<GetCurrentDeploymentPortHandler> _logger;

        public GetCurrentDeploymentPortHandler(
            IHostManager hostManager,
            ILogger<GetCurrentDeploymentPortHandler> logger)
        {
            _hostManager = hostManager;
            _logger = logger;
        }

        public Task<OneOf<int?, ErrorMessage>> Handle(
            GetCurrentDeploymentPortQuery request,
            CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de Current Deployment Port recebida: {0}{1}",
                System.Environment.NewLine,
                JsonConvert.SerializeObject(request, Formatting.Indented));

            if (!_hostManager.IsOnline)
            {
                // default(int?) is null. The explicit generic argument makes OneOf wrap it in the
                // int? branch.
                return Task.FromResult<OneOf<int?, ErrorMessage>>(default(int?));
            }

            // The port is read at the moment of the query, so it reflects whatever the host
            // manager reports at that time.
            return Task.FromResult<OneOf<int?, ErrorMessage>>(_hostManager?.ListeningPort);
        }
    }
}
