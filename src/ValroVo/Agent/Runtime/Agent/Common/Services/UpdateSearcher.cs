/*
 * Background service that searches for host updates on a timer. StartAsync reads the period in
 * hours from configuration, clamped to 1–6 with 2 as the default, and fires the first search at
 * once. Each run creates its own scope and asks IUpdateManager to find and deploy an update for
 * the host. If a deployment comes back, IHostManager starts it, and the database changes are then
 * saved. Failures are logged, and the timer keeps ticking until StopAsync disposes it.
 */
using Microsoft.EntityFrameworkCore;

using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.Host.Services;
using ValroVo.Agent.Provider.EntityFramework;

namespace ValroVo.Agent.Runtime.Agent.Common.Services;

public class UpdateSearcher : IHostedService
{
    /// <summary>
    /// These bounds are in hours and clamp the configured period in GetSchedulePeriod.
    /// </summary>
    private const int MinScheduleTime = 1; // hour
    private const int MaxScheduleTime = 6; // hour
    private const int DefaultScheduleTime = 2; // hour

    private readonly IServiceProvider _services;
    private readonly IConfiguration _config;
    private readonly ILogger<UpdateSearcher> _logger;
    /// <summary>
    /// Stays null until StartAsync runs, so StopAsync uses a null-conditional dispose.
    /// </summary>
    private Timer? _timer;

    public UpdateSearcher(IServiceProvider services, IConfiguration config)
    {
        _services = services;
        _config = config;
        using var scope = services.CreateScope();
        _logger = scope.ServiceProvider.GetRequiredService<ILogger<UpdateSearcher>>();
    }

    private async Task SearchUpdateAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Iniciando busca por atualizações");

        // Each run gets a new scope, so the database context and services it resolves are not
        // shared between ticks.
        using var serviceScope = _services.CreateScope();
        await using var dbContext = serviceScope.ServiceProvider.GetRequiredService<AbstractDbContext>();
        var updateService = serviceScope.ServiceProvider.GetRequiredService<IUpdateManager>();
        var deploymentEntity = await updateService.FindAndDeployAsync(ApplicationName.Host, cancellationToken).ConfigureAwait(false);
        if (deploymentEntity is not null)
        {
            var hostManager = serviceScope.ServiceProvider.GetRequiredService<IHostManager>();
            await hostManager.StartAsync(deploymentEntity, cancellationToken).ConfigureAwait(false);
        }

        // The save runs whether or not a deployment was found, so it keeps whatever
        // FindAndDeployAsync tracked.
        await dbContext.SaveChangesAsync(cancellationToken);
    }

    private void TrySearchUpdate(object? stateInfo)
    {
        try
        {
            // Timer callbacks are synchronous, so the pool thread blocks until the async search
            // finishes. CancellationToken.None means StopAsync does not cancel a run that is
            // already going.
            SearchUpdateAsync(CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        catch (Exception exception)
        {
            // Catching here keeps an exception from escaping the thread-pool callback, where it
            // would end the process, so later ticks still run.
            _logger.LogError(exception, "Falha na busca de atualizações");
        }
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var schedulePeriod = GetSchedulePeriod();
        var interval = TimeSpan.FromHours(schedulePeriod);
        _logger.LogInformation("Iniciando rotina de busca de atualizações com intervalos de busca de {Interval}", interval);
        // A due time of zero runs the first search as soon as the host starts, and later searches
        // follow every interval.
        _timer = new Timer(TrySearchUpdate, new AutoResetEvent(true), TimeSpan.Zero, interval);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Parando rotina de busca de atualizações");
        _timer?.Dispose();
        return Task.CompletedTask;
    }

    private int GetSchedulePeriod()
    {
        // Relational patterns do not match null, so a missing value reaches the null arm. For
        // example, 0 becomes 1, 10 becomes 6, a missing value becomes 2, and 4 stays 4.
        var schedulePeriod = _config.GetValue<int?>("UpdateManager:SchedulePeriod");
        return schedulePeriod switch
        {
            < MinScheduleTime => MinScheduleTime,
            > MaxScheduleTime => MaxScheduleTime,
            null => DefaultScheduleTime,
            _ => schedulePeriod.Value
        };
    }
}
