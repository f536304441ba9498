/*
 * Handles the MediatR command that starts the host with either a chosen deployment or the latest
 * one. The handler loads the deployment by id when one is given, and otherwise loads the latest
 * deployment for the host application. It checks that deployment against the host-application
 * specification. It then starts the deployment only when it differs from the one the host manager
 * currently holds. Success is reported as true even when nothing was started.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.Host.Services;
using ValvaZo.Agent.Domain.Core.Host.Specifications;

namespace ValvaZo.Agent.Application.Core.Host.Commands.StartHost
{
    /// <summary>
    /// A null DeploymentId means the latest host deployment is used instead of a specific one.
    /// </summary>
    public record StartHostCommand(Guid? DeploymentId) : IRequest<OneOf<bool, ErrorMessage>>;

    public class StartHostHandler : IRequestHandler<StartHostCommand, OneOf<bool, ErrorMessage>>
    {
        private readonly IHostManager _host;
        private readonly IDeploymentRepository _deployments;
        private readonly IValidatorFactory _validatorFactory;
        private readonly ILogger<StartHostHandler> _logger;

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
        
        public async Task<OneOf<bool, ErrorMessage>> Handle(StartHostCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Comando de inciar o Host recebido: {0}{1}",
                Environment.NewLine,
                JsonConvert.SerializeObject(request, Formatting.Indented));

            var deployment =
                request.DeploymentId.HasValue
                    ? await _deployments.GetByIdAsync(request.DeploymentId.Value, cancellationToken)
                    : await _deployments.GetLatestByApplicationAsync(ApplicationName.Host, cancellationToken);

            // Validation runs before any start, so a deployment that fails the specification
            // returns its errors instead of being launched.
            var validResult = Validate(deployment);

            if (!validResult.IsValid)
            {
                return validResult.Errors;
            }
            
            // A restart with the same deployment is skipped. For example, if the requested and
            // current deployments share an Id, StartAsync is not called and true is still
            // returned.
            if (ShouldStartWithNewDeployment(deployment, _host.CurrentDeploy))
            {
                await _host.StartAsync(deployment, cancellationToken);
            }

            return true;
        }

        private IValidationResult Validate(Domain.Core.Common.AppDeployment instance)
        {
            return _validatorFactory
                .New<Domain.Core.Common.AppDeployment>("start-host")
                .AddSpecification(
                    new AppDeploymentShouldBeHostApplicationSpec(),
                    "start-host.deployment-should-be-host-application")
                .Validate(instance);
        }

        /// <summary>
        /// True when there is no current deployment or when the two Ids differ. The comparison uses
        /// Id only.
        /// </summary>
        private static bool ShouldStartWithNewDeployment(
            Domain.Core.Common.AppDeployment toStart,
            Domain.Core.Common.AppDeployment current
            )
        {
            return current == null
                || toStart.Id != current.Id;
        }
    }
}
