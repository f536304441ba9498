/*
 * Resolves the logs folder of one deployment. The handler logs the query and loads the deployment
 * by id from the repository. It returns the deployment's work directory with "/logs" appended, or
 * an ErrorMessage with code get-host-logs-path when no deployment has that id.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Common.Repositories;

namespace ValvaZo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogsPath
{
    public class GetAppDeploymentLogsPathHandler : IRequestHandler<GetAppDeploymentLogsPathQuery, OneOf<string, ErrorMessage>>
    {
        #region [ Fields ]
        private readonly IDeploymentRepository _deployments;
        private readonly ILogger<GetAppDeploymentLogsPathHandler> _logger;
        #endregion

        public GetAppDeploymentLogsPathHandler(
            IDeploymentRepository deployments,
            ILogger<GetAppDeploymentLogsPathHandler> logger)
        {
            _deployments = deployments;
            _logger = logger;
        }

        public async Task<OneOf<string, ErrorMessage>> Handle(GetAppDeploymentLogsPathQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de logs-path por deployment recebida: {0}{1}",
                System.Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));

            var appDeployment = await _deployments.GetByIdAsync(request.DeploymentId, cancellationToken);

            // A null lookup is the only not-found case; the resulting path is never checked on
            // disk.
            if (appDeployment is null)
            {
                return new ErrorMessage{
                    Code = "get-host-logs-path",
                    Message = "Não foi localizado um deployment com o id informado",
                };
            }

            // The separator is always a forward slash, whatever the host; for example, a
            // WorkDirectory of /srv/app gives /srv/app/logs.
            return $"{appDeployment.WorkDirectory}/logs";
        }
    }
}
