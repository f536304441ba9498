using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.Host.Services;
using ValroVo.Agent.Domain.Core.Host.Specifications;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Validation;

namespace ValroVo.Agent.Application.Core.Host.Commands.StartHost;

/// <summary>
/// Representa o manipulador do comando de iniciar o aplicatio do cliente. 
/// </summary>
public class StartHostHandler : IRequestHandler<StartHostCommand, OneOf<bool, ErrorMessage>>
{
    private readonly IHostManager _host;
    private readonly IDeploymentRepository _deployments;
    private readonly IValidatorFactory _validatorFactory;
    private readonly ILogger<StartHostHandler> _logger;

    /// <summary>
    /// Cria uma instancia da classe
    /// </summary>
    public StartHostHandler(
        IHostManager host,
        IDeploymentRepository deployments,
        IValidatorFactory validatorFactory,
        ILogger<StartHostHandler> logger)
    {
        _host = host;
        _deployments = deployments;
        _validatorFactory = validatorFactory;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<OneOf<bool, ErrorMessage>> Handle(StartHostCommand request, CancellationToken cancellationToken)
    {
        // Environment.NewLine is passed as a template argument so the destructured request starts
        // on its own line in the log output.
        _logger.LogInformation("Comando de inciar o Host recebido: {NewLine}{@Request}", Environment.NewLine, request);

        // If deployment is not informed, getting the last one.
        var toStart = request.DeploymentId.HasValue
            ? await _deployments.GetByIdAsync(request.DeploymentId.Value, cancellationToken)
            : await _deployments.GetLatestByApplicationAsync(ApplicationName.Host, cancellationToken);

        // Validate deployment
        var validation = Validate(toStart!);
        if (!validation.IsValid)
        {
            // The validation errors convert implicitly to the ErrorMessage side of the OneOf, so
            // the caller gets the error and the host is not touched.
            return validation.Errors!;
        }

        // Check if we should start host
        if (!_host.IsOnline || ShouldStartWithNewDeployment(toStart!, _host.CurrentDeploy))
        {
            // Starting only when the host is offline or the deployment differs keeps a repeated
            // command for the running deployment from restarting the host.
            await _host.StartAsync(toStart!, cancellationToken);
        }

        // True is returned both when the host was started and when the requested deployment was
        // already current.
        return true;
    }

    /// <summary>
    /// Valida os dados do deploy
    /// </summary>
    private IValidationResult Validate(AppDeployment instance)
    {
        // The factory sets "start-host" as the outer error code; each failing specification adds
        // its own code to the details.
        var validator = _validatorFactory.New<AppDeployment>("start-host")
            .AddSpecification(new AppDeploymentShouldBeHostApplicationSpec(), "start-host.deployment-should-be-host-application");

        return validator.Validate(instance);
    }

    /// <summary>
    /// Verifica se deve ser iniciado o Host
    /// </summary>
    private static bool ShouldStartWithNewDeployment(AppDeployment toStart, AppDeployment? current)
    {
        // Deployments are compared by Id, not by reference, so a freshly loaded copy of the
        // current deployment counts as the same one.
        return current == null || toStart.Id != current.Id;
    }
}
