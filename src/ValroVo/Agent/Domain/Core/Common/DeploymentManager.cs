/*
 * Installs and removes application deployments on disk. DeployAsync streams the package from a URL
 * into a temporary file and unzips it into the deployment's work directory. It deletes the
 * temporary file whether or not extraction succeeds, then on non-Windows systems gives the owner
 * read, write and execute rights recursively. The work directory is picked lazily and stored back
 * on the deployment, and UndeployAsync deletes whatever path is stored there. Download, extraction
 * and file deletion are virtual, so subclasses can replace them.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Domain.Core.Common;

public class DeploymentManager : IDeploymentManager
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<DeploymentManager> _logger;

    public DeploymentManager(IHttpClientFactory httpClientFactory, ILogger<DeploymentManager> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public async Task DeployAsync(AppDeployment deployment, Uri downloadUrl, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Inicando deploy {Deployment} fazendo o download do arquivo {DownloadUrl}", deployment, downloadUrl);
        var downloadFile = await DownloadFileAsync(downloadUrl, cancellationToken);
        _logger.LogInformation("Download do deployment {Deployment} concluído e salvo em {DownloadFile}", deployment, downloadFile);

        _logger.LogInformation("Iniciando extração de arquivos para o deploy {Deployment}", deployment);
        var targetDirectory = GetTargetDirectory(deployment);
        try
        {
            await ExtractToDirectoryAsync(downloadFile, targetDirectory, cancellationToken);
        }
        finally
        {
            // CancellationToken.None keeps an already cancelled token from stopping this cleanup
            // after a failed or cancelled extraction.
            await DeleteDownloadFileAsync(downloadFile, CancellationToken.None);
        }
        // A chmod failure is only logged, so the deploy still completes and logs success.
        SetFullControlPermissions(targetDirectory);
        _logger.LogInformation("Arquivos do deployment {Deployment} foram movidos para seu diretório {TargetDirectory}", deployment, targetDirectory);
    }

    public Task UndeployAsync(AppDeployment deployment, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Processo para desfazer o deploy {AppDeployment} iniciado", deployment);
        // The token only keeps the delete from starting; once running, the recursive delete is not
        // interrupted. A blank or missing WorkDirectory makes this a no-op.
        return Task.Factory.StartNew(() =>
        {
            if (Directory.Exists(deployment.WorkDirectory))
            {
                Directory.Delete(deployment.WorkDirectory, true);
            }
        }, cancellationToken);
    }

    protected virtual async Task<string> DownloadFileAsync(Uri downloadUrl, CancellationToken cancellationToken)
    {
        var http = _httpClientFactory.CreateClient();
        // The name has no directory part, so the package is written to the process's current
        // directory.
        string tempFileName = Path.GetRandomFileName();

        // ResponseHeadersRead lets the body be streamed to disk rather than buffered in memory; a
        // non-success status throws before any file is created.
        using var downloadResponse = await http.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        downloadResponse.EnsureSuccessStatusCode();
        await using var downloadStream = await downloadResponse.Content.ReadAsStreamAsync(cancellationToken);
        await using var tempFileStream = File.Open(tempFileName, FileMode.Create);

        await downloadStream.CopyToAsync(tempFileStream, cancellationToken);
        tempFileStream.Close();
        return tempFileName;
    }

    /// <summary>
    /// This ZipFile overload throws if a file being extracted already exists in the target
    /// directory.
    /// </summary>
    protected virtual Task ExtractToDirectoryAsync(string downloadFile, string targetDirectory, CancellationToken cancellationToken)
        => Task.Factory.StartNew(() => ZipFile.ExtractToDirectory(downloadFile, targetDirectory), cancellationToken);

    protected virtual Task DeleteDownloadFileAsync(string downloadFile, CancellationToken cancellationToken)
        => Task.Factory.StartNew(() => File.Delete(downloadFile), cancellationToken);

    private static string GetTargetDirectory(AppDeployment deployment)
    {
        // A blank WorkDirectory is filled from the deployment Id, which changes the caller's
        // object. CreateDirectory succeeds whether or not the folder already exists and returns
        // its absolute path.
        if (string.IsNullOrWhiteSpace(deployment.WorkDirectory))
        {
            deployment.WorkDirectory = ValvaZo.Agent.Domain.Core.AgentInstance.GetPath("deployments", deployment.Id.ToString());
        }
        return Directory.CreateDirectory(deployment.WorkDirectory).FullName;
    }

    private void SetFullControlPermissions(string path)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return;
        }

        // Standard output is read to the end before WaitForExit so that a full pipe buffer can't
        // leave chmod blocked while this thread waits.
        using (var process = new Process())
        {
            process.StartInfo = new ProcessStartInfo
            {
                FileName = "chmod",
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            process.StartInfo.ArgumentList.Add("-R");
            process.StartInfo.ArgumentList.Add("u+rwx");
            process.StartInfo.ArgumentList.Add(path);
            process.Start();
            process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                _logger.LogError("chmod command failed: {Error}", error);
            }
        }
    }
}
