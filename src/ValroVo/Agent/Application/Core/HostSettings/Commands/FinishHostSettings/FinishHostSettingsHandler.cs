/*
 * Finishes host setup in one pass. It validates the request, starts the host, checks the
 * connection, registers connectors and configures the integration endpoints, then reports a status
 * for each of the last three steps. Invalid input throws before anything starts. The three steps
 * are awaited one after another, and their results are only mapped into the response at the end,
 * so a bad result from one step does not skip the later ones. The same health-check path serves
 * both the local connection check and the public health-check URI handed to the integration setup.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValvaZo.Agent.CrossCutting.Core;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Domain.Core.Common.Exceptions;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.Host.Services;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.FinishHostSettings;

/// <summary>
///     Job to configure and startup ValroVo Host Application
/// </summary>
public class
    FinishHostSettingsHandler : IRequestHandler<FinishHostSettingsCommand, FinishHostSettingsResponse>
{
    /// <summary>
    /// Health check endpoint path
    /// </summary>
    private const string HealthCheckPath = "/_/health/readiness";
    
    private readonly IValidator<FinishHostSettingsRequest> _validator;
    private readonly IStringLocalizer<Messages> _localizer;
    private readonly IHostManager _hostManager;
    private readonly IValroVoApiService _valroVoApiService;
    private readonly IIntegrationSetupApi _integrationSetupApi;
    private readonly ILogger<FinishHostSettingsHandler> _logger;

    public FinishHostSettingsHandler(
        IValidator<FinishHostSettingsRequest> validator,
        IStringLocalizer<Messages> localizer,
        IHostManager hostManager,
        IValroVoApiService valroVoApiService,
        IIntegrationSetupApi integrationSetupApi,
        ILogger<FinishHostSettingsHandler> logger)
    {
        _validator = validator;
        _localizer = localizer;
        _hostManager = hostManager;
        _valroVoApiService = valroVoApiService;
        _integrationSetupApi = integrationSetupApi;
        _logger = logger;
    }

    public async Task<FinishHostSettingsResponse> Handle(FinishHostSettingsCommand request,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("Comando para finalizar configuração do ValroVo recebida. Payload: {@Payload}", request);

        var validationResult = await _validator.ValidateAsync(request.Data, cancellationToken);
        
        // Every validation error is carried as an ErrorDetailed with its code and message, so the
        // caller sees all failures at once, not just the first.
        if (!validationResult.IsValid)
        {
            throw new UserFriendlyException("finish-host-settings.invalid-request-data",
                _localizer[Messages.FinishHostSettingsHandler_InvalidRequestData])
            {
                ErrorDetails = validationResult.Errors
                    .Select(err => new ErrorDetailed(err.ErrorCode, err.ErrorMessage))
                    .ToArray()
            };
        }

        // When the host is online, its current deployment is handed back to StartAsync; when it is
        // not, null is passed.
        var currentDeployment = _hostManager.IsOnline ? _hostManager.CurrentDeploy : null;
        await _hostManager.StartAsync(currentDeployment!, cancellationToken);
        
        // Awaited after the start, so the check happens only once StartAsync has finished.
        var connectionResult = await _valroVoApiService.EnsureConnectionAsync(
            HealthCheckPath, cancellationToken);

        var registerConnectorsResult = await _valroVoApiService.RegisterConnectorsAsync(
            request.Data.ConnectorUri, cancellationToken);
        
        // The health-check URI is null when ValroVoPublicUri is null or empty, while the public
        // URI itself is passed through unchanged.
        var integrationConfigResult = await _integrationSetupApi.ConfigureIntegrationEndpointsAsync(
            request.Data.ErpIntegrationSetupUri,
            request.Data.ValroVoPublicUri,
            GetPublicValroVoHealthCheckUri(request.Data),
            cancellationToken);
        
        LogStartupMode(request.Data);
        
        return new FinishHostSettingsResponse(
            FinishHostSettingsStatus.Map(connectionResult),
            FinishHostSettingsStatus.Map(registerConnectorsResult),
            FinishHostSettingsStatus.Map(integrationConfigResult));
    }
    
    /// <summary>
    /// Constructs the public ValroVo health check URI from the ValroVoPublicUri using the standard ValvaZo endpoint
    /// </summary>
    private static string? GetPublicValroVoHealthCheckUri(FinishHostSettingsRequest data)
    {
        // Null or empty yields null instead of throwing; any other value must be absolute, or the
        // Uri constructor throws UriFormatException.
        if (string.IsNullOrEmpty(data.ValroVoPublicUri))
            return null;
            
        var valroVoPublicUri = new Uri(data.ValroVoPublicUri, UriKind.Absolute);
        
        // Use standard health check path
        var healthCheckRelativeUri = new Uri(HealthCheckPath, UriKind.Relative);
        // Because the relative path begins with a slash, it replaces the base path rather than
        // appending to it. A public URI ending in /app/ still yields /_/health/readiness at the
        // host root, with scheme, host and port kept.
        var fullHealthCheckUri = new Uri(valroVoPublicUri, healthCheckRelativeUri);
        
        return fullHealthCheckUri.AbsoluteUri;
    }
    
    /// <summary>
    /// Logs the startup mode based on available configuration
    /// </summary>
    private void LogStartupMode(FinishHostSettingsRequest data)
    {
        // IsNullOrEmpty treats null and empty alike as absent, but a whitespace-only value counts
        // as present.
        var hasConnectorUri = !string.IsNullOrEmpty(data.ConnectorUri);
        var hasIntegrationSetupUri = !string.IsNullOrEmpty(data.ErpIntegrationSetupUri);
        
        // "Only ValroVo" mode is logged only when both connector and integration setup URIs are
        // empty; either one alone counts as the assisted setup mode.
        if (!hasConnectorUri && !hasIntegrationSetupUri)
        {
            _logger.LogInformation("Modo de inicialização: Somente ValroVo. " +
                                   "Apenas o host do ValroVo foi iniciado com as configurações básicas");
        }
        else
        {
            _logger.LogInformation("Modo de inicialização: Instalação Facilitada. " +
                                   "O host do ValroVo foi iniciado com a integração e conectores já configurados");
        }
    }
}
