/*
 * Looks up a deployment by id and returns the full text of the newest ".txt" file in the "logs"
 * folder under its work directory. Handle logs the incoming query, asks the repository for the
 * deployment and builds the folder path, then hands off to GetLastFileLogAsync to pick and read
 * the file. Both failure paths return an ErrorMessage with the same code, "get-host-logs": one
 * when the deployment is unknown, the other when no log file exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Repositories;

namespace ValvaZo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogs;

public record GetAppDeploymentLogsQuery(Guid DeploymentId) : IRequest<OneOf<string, ErrorMessage>>;

public class GetAppDeploymentLogsHandler : IRequestHandler<GetAppDeploymentLogsQuery, OneOf<string, ErrorMessage>>
{
    private readonly IDeploymentRepository _deployments;
    private readonly ILogger<GetAppDeploymentLogsHandler> _logger;

    public GetAppDeploymentLogsHandler(IDeploymentRepository deployments, ILogger<GetAppDeploymentLogsHandler> logger)
    {
        _deployments = deployments;
        _logger = logger;
    }

    public async Task<OneOf<string, ErrorMessage>> Handle(GetAppDeploymentLogsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca de logs por deployment recebida: {0}{1}",
            Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
        
        // A null result ends the query with the "deployment not found" error, before any disk
        // access.
        AppDeployment? deployment = await _deployments.GetByIdAsync(request.DeploymentId, cancellationToken);

        if (deployment is null)
        {
            return new ErrorMessage
            {
                Code = "get-host-logs",
                Message = "Não foi localizado um deployment com o id informado"
            };
        }

        // The path is joined with a forward slash, so for a work directory "/srv/app" the folder
        // read is "/srv/app/logs".
        string logsDirectory = $"{deployment.WorkDirectory}/logs";

        return await GetLastFileLogAsync(logsDirectory, cancellationToken);
    }

    private async Task<OneOf<string, ErrorMessage>> GetLastFileLogAsync(string directory, CancellationToken cancellationToken)
    {
        // A missing folder counts as an empty one and reaches the error result below.
        var dir = new DirectoryInfo(directory);

        // The newest file is picked by creation time, not last write time, so a long-running log
        // that is still being appended to loses to any file created after it.
        FileInfo? log = (dir.Exists ? dir.GetFiles("*.txt") : [])
            .OrderByDescending(p => p.CreationTime)
            .FirstOrDefault();

        if (log is null)
        {
            return new ErrorMessage
            {
                Code = "get-host-logs",
                Message = "Não foi localizado nenhum arquivo de log para consumir"
            };
        }

        // FileShare.ReadWrite lets the file open while another process still has it open for
        // writing.
        await using var fs = log.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        
        // The buffer is sized to the length at open time, so text appended after that point is not
        // returned.
        byte[] buffer = new byte[fs.Length];
        
        await fs.ReadAsync(buffer.AsMemory(0, (int) fs.Length), cancellationToken);

        // The log is read as UTF-8, so accented characters come through as written.
        return Encoding.UTF8.GetString(buffer);
    }
}
