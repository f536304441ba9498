/*
 * Launches and supervises one Host child process, keeping the running deployment, the recorded
 * port and the process handle in properties that IsOnline reads together. The parameterless
 * StartAsync, also used as the hosted-service start, loads the Host settings and takes
 * CurrentDeploy or else the latest stored Host deployment. It launches that deployment through
 * TryLaunch, which builds the start info from settings and configuration. StartAsync with a
 * deployment stops any running process first, and RestartAsync reuses that path with the current
 * deployment. StopAsync kills the whole process tree and clears the state.
 */
using System.Diagnostics;
using Serilog.Core;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.Services;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.Host.Services;
using ValroVo.Agent.Domain.Core.HostSettings.Extensions;

namespace ValroVo.Agent.Runtime.Agent.Host.Services;

public class HostExecutor : IHostedService, IHostManager
{
    public AppDeployment? CurrentDeploy { get; private set; }
    public int? ListeningPort { get; private set; }
    public bool IsOnline => CurrentDeploy is not null && Process is not null;
    private Process? Process { get; set; }

    internal const string ValroVoEnvironmentName = "VALROVO_ENVIRONMENT";
    internal const string ValroVoGetDataLimitInKiloBytes = "VALROVO_GETDATALIMIT_KB";
    internal const string ValroVoReportGetDataLimitInKiloBytes = "VALROVO_REPORT_GETDATALIMIT_KB";

    private readonly IAppSettingsRepository _settings;
    private readonly IDeploymentRepository _deployments;
    private readonly IConfiguration _configuration;
    private readonly IAppSettingsAnonymizer _appSettingsAnonymizer;

    private readonly ILogger<HostExecutor> _logger;

    public HostExecutor(IServiceProvider services)
    {
        // All dependencies come from one scope created here, so scoped services are kept for the
        // lifetime of this executor.
        var scope = services.CreateScope();
        _settings = scope.ServiceProvider.GetRequiredService<IAppSettingsRepository>();
        _deployments = scope.ServiceProvider.GetRequiredService<IDeploymentRepository>();
        _configuration = scope.ServiceProvider.GetRequiredService<IConfiguration>();
        _appSettingsAnonymizer = scope.ServiceProvider.GetService<IAppSettingsAnonymizer>();

        _logger = scope.ServiceProvider.GetRequiredService<ILogger<HostExecutor>>();
    }

    public async Task StartAsync(AppDeployment deployment, CancellationToken cancellationToken)
    {
        if (IsOnline)
        {
            await StopAsync(cancellationToken);
        }

        // This is assigned before the parameterless overload runs so that it launches this
        // deployment instead of the latest stored one.
        CurrentDeploy = deployment;
        await StartAsync(cancellationToken);
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Retorna todas as configurações do Host
        var settings = (await _settings.GetAllByApplication(ApplicationName.Host, cancellationToken))
            .GetNonNullValues().ToList();

        var deployment = CurrentDeploy ??
                         await _deployments.GetLatestByApplicationAsync(ApplicationName.Host, cancellationToken);

        // A port already recorded wins; StopAsync resets it to null, so a restart reads it again
        // from settings. The port is only recorded here and never passed to the process.
        var port = ListeningPort ?? settings.GetHostPort();

        // Without a deployment nothing changes and IsOnline stays false.
        if (deployment is null)
        {
            _logger.LogWarning("Nenhum deployment do Host para ser executado");
            return;
        }

        // State is written only on success. After a failed launch Process stays null, so IsOnline
        // is false even if CurrentDeploy was set by the overload.
        if (TryLaunch(deployment, settings, out var process))
        {
            Process = process;
            CurrentDeploy = deployment;
            ListeningPort = port;
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        // se não estivar on-line, retorne
        if (!IsOnline)
        {
            return;
        }

        _logger.LogInformation("Parando o Host");

        // Finaliza o Host
        Process!.Kill(entireProcessTree: true);
        // If the token is cancelled while waiting, the exception propagates before the fields
        // below are cleared, so IsOnline stays true.
        await Process!.WaitForExitAsync(cancellationToken);

        // Limpa as variáveis de controle
        CurrentDeploy = null;
        ListeningPort = null;
        Process!.Dispose();
        Process = null;

        _logger.LogInformation("Host foi parado com sucesso");
    }

    public async Task RestartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Reiniciando o Host");

        // Se o host não estiver em execução não da para reiniciar
        if (!IsOnline)
        {
            // Restart needs a running process because it relaunches CurrentDeploy; call StartAsync
            // to begin from a stopped state.
            throw new InvalidOperationException(
                "O Host deve estar em execução para execução do comando de reiniciar");
        }

        await StartAsync(CurrentDeploy!, cancellationToken);
    }

    protected ProcessStartInfo CreateProcessStartInfo(AppDeployment deployment,
        IEnumerable<AppSettings> settings)
    {
        // For example, WorkDirectory /opt/host and Entrypoint Host give /opt/host/Host, which runs
        // with /opt/host as its working directory.
        var path = Path.Combine(deployment.WorkDirectory, deployment.Entrypoint);

        // Launch new instance
        var startInfo = new ProcessStartInfo(path)
        {
            WorkingDirectory = deployment.WorkDirectory
        };

        // Sets environments variables
        foreach (var s in settings)
        {
            // The ASPNETCORE_URLS setting is exported under the name URLS. Every other setting
            // keeps its name, and a later setting with the same name overwrites an earlier one.
            if (s.Name == "ASPNETCORE_URLS")
            {
                startInfo.Environment["URLS"] = s.Value.ToString()!;
            }
            else
            {
                startInfo.Environment[s.Name] = s.Value.ToString()!;
            }
        }

        // This is written after the loop, so it overrides any setting of that name. The double
        // underscore is the .NET configuration separator for Serilog:OutputTargets, and the value
        // is a quoted string.
        startInfo.Environment["Serilog__OutputTargets"] = "\"File\"";

        // These three configuration keys fill in only what the settings and the inherited
        // environment left missing or empty.
        AddEnvironmentValueFromConfigIfExists(startInfo.Environment, ValroVoEnvironmentName);
        AddEnvironmentValueFromConfigIfExists(startInfo.Environment, ValroVoGetDataLimitInKiloBytes);
        AddEnvironmentValueFromConfigIfExists(startInfo.Environment, ValroVoReportGetDataLimitInKiloBytes);

        return startInfo;
    }

    /// <summary>
    /// Any exception while logging, building the start info or starting the process is logged and
    /// turned into false with a null process.
    /// </summary>
    private bool TryLaunch(AppDeployment deployment, IEnumerable<AppSettings> settings, out Process? process)
    {
        try
        {
            _logger.LogInformation("Inicializando o Host utilizando o deploy: {Deployment}", deployment);
            _logger.LogInformation("Configurações sendo aplicadas: {NewLine}{AppSettings}",
                Environment.NewLine, string.Join(Environment.NewLine, _appSettingsAnonymizer.Anonymize(settings)));

            var startInfo = CreateProcessStartInfo(deployment, settings);

            process = System.Diagnostics.Process.Start(
                startInfo
            );

            _logger.LogInformation("O Host foi iniciado na url {Url}", settings.GetHostUrls());

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Erro ao inicializar o Host utilizando o deploy: {Deployment} ", deployment);
            process = null;

            return false;
        }
    }

    private void AddEnvironmentValueFromConfigIfExists(IDictionary<string, string> environment, string key, string? defaultValue = null)
    {
        if (TryGetValueToAddOnEnvironment(environment, key, out var toAddValue, defaultValue))
        {
            environment[key] = toAddValue!;
            _logger.LogInformation("Variável de ambiente {VariableName} atualizada com o valor {VariableValue}", key, toAddValue);
        }
    }

    /// <summary>
    /// Returns true only when the key is absent or empty and the configuration value, or else
    /// defaultValue, is non-empty. Since the environment starts as a copy of this process's
    /// variables, an inherited value also blocks the update. For example, if settings give
    /// VALROVO_ENVIRONMENT as empty and configuration gives Production, Production is written; if
    /// settings gave Staging, Staging is kept.
    /// </summary>
    private bool TryGetValueToAddOnEnvironment(IDictionary<string, string> environment, string key, out string? toAddValue, string? defaultValue = null)
    {
        var doesNotContain = !environment.TryGetValue(key, out var currentValue);
        toAddValue = _configuration[key] ?? defaultValue;

        return (doesNotContain || string.IsNullOrEmpty(currentValue)) && !string.IsNullOrEmpty(toAddValue);
    }
}
