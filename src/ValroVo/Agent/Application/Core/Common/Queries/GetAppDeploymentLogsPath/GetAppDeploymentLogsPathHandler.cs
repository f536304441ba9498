using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogsPath;

/// <summary>
/// Implementação concreta de <see cref="IRequestHandler{TRequest,TResponse}"/> que reprenta um manipulador de
/// query que obtém o caminho dos logs de um determinado deployment
/// </summary>
public class GetAppDeploymentLogsPathHandler : IRequestHandler<GetAppDeploymentLogsPathQuery, OneOf<string, ErrorMessage>>
{
    private readonly IDeploymentRepository _deployments;
    private readonly ILogger<GetAppDeploymentLogsPathHandler> _logger;

    /// <summary>
    /// Cria uma instancia da classe
    /// </summary>
    public GetAppDeploymentLogsPathHandler(IDeploymentRepository deployments, ILogger<GetAppDeploymentLogsPathHandler> logger)
    {
        _deployments = deployments;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<OneOf<string, ErrorMessage>> Handle(GetAppDeploymentLogsPathQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca de logs-path por deployment recebida: {NewLine}{@Request}", Environment.NewLine, request);
        
        var deployment = await _deployments.GetByIdAsync(request.DeploymentId, cancellationToken);

        if (deployment == null)
        {
            return new ErrorMessage
            {
                Code = "get-host-logs-path",
                Message = "Não foi localizado um deployment com o id informado"
            };
        }

        // The path is built by plain concatenation and is not checked for existence here.
        return deployment.WorkDirectory + "/logs";
    }
}
