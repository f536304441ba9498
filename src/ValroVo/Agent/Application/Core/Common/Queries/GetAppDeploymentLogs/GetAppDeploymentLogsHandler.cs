using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogs;

/// <summary>
/// Implementação concreta de <see cref="IRequestHandler{TRequest,TResponse}"/> que reprenta um manipulador de
/// query que obtém o conteúdo de um descritor de arquivo de log de um determinado deployment
/// </summary>
public class GetAppDeploymentLogsHandler : IRequestHandler<GetAppDeploymentLogsQuery, OneOf<string, ErrorMessage>>
{
    private readonly IDeploymentRepository _deployments;
    private readonly ILogger<GetAppDeploymentLogsHandler> _logger;

    /// <summary>
    /// Cria uma instancia da classe
    /// </summary>
    public GetAppDeploymentLogsHandler(IDeploymentRepository deployments, ILogger<GetAppDeploymentLogsHandler> logger)
    {
        _deployments = deployments;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<OneOf<string, ErrorMessage>> Handle(GetAppDeploymentLogsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca de logs por deployment recebida: {NewLine}{@Request}", Environment.NewLine, request);
        
        var deployment = await _deployments.GetByIdAsync(request.DeploymentId, cancellationToken);

        if (deployment == null)
        {
            return new ErrorMessage
            {
                Code = "get-host-logs",
                Message = "Não foi localizado um deployment com o id informado"
            };
        }

        // The logs folder is always the "logs" subfolder of the deployment's work directory,
        // matching GetAppDeploymentLogsPathHandler.
        return await GetLastFileLogAsync(deployment.WorkDirectory + "/logs", cancellationToken);
    }

    /// <summary>
    /// Obtém o ultimo arquivo de log de um diretório informado
    /// </summary>
    /// <param name="directory">O caminho do diretório</param>
    private static async Task<OneOf<string, ErrorMessage>> GetLastFileLogAsync(
        string directory, CancellationToken cancellationToken)
    {
        // A missing folder counts as an empty one and reaches the error result below.
        var directoryInfo = new DirectoryInfo(directory);

        // The newest file is chosen by creation time, not by write time or name; MaxBy returns
        // null when there are no .txt files.
        var lastFileLog = (directoryInfo.Exists ? directoryInfo.GetFiles("*.txt") : [])
            .MaxBy(p => p.CreationTime);

        if (lastFileLog == null)
        {
            return new ErrorMessage
            {
                Code = "get-host-logs",
                Message = "Não foi localizado nenhum arquivo de log para consumir"
            };
        }

        await using var log = lastFileLog.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        
        // The file is read in one buffer sized to its length, so the cast to int limits it to
        // about 2 GB.
        var buffer = new byte[log.Length];
        await log.ReadAsync(buffer.AsMemory(0, (int)log.Length), cancellationToken);

        // The log is read as UTF-8, so accented text comes back as written.
        return System.Text.Encoding.UTF8.GetString(buffer);
    }
}
