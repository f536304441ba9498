/*
 * Handles the command to look for a newer host version. The update manager finds and deploys a
 * newer version for the host application, and the handler can then start it on the host manager.
 * It returns the new deployment's Id, or an error message when no newer version is found.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.Host.Services;

namespace ValvaZo.Agent.Application.Core.Host.Commands.UpdateHost
{
    public class UpdateHostHandler : IRequestHandler<UpdateHostCommand, OneOf<Guid, ErrorMessage>>
    {
        private readonly IUpdateManager _updateManager;
        private readonly IHostManager _hostManager;
        private readonly ILogger<UpdateHostHandler> _logger;

        public UpdateHostHandler(
            IUpdateManager updateManager, 
            IHostManager hostManager,
            ILogger<UpdateHostHandler> logger)
        {
            _updateManager = updateManager;
            _hostManager = hostManager;
            _logger = logger;
        }
        
        public async Task<OneOf<Guid, ErrorMessage>> Handle(UpdateHostCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Comando de busca de atualizações do Host");

            var updatedDeployment = 
                await _updateManager.FindAndDeployAsync(ApplicationName.Host, cancellationToken);

            // A null result means no newer version exists. It becomes the error branch with code
            // host.update-host.not-found, and nothing is started.
            if (updatedDeployment == null)
            {
                return new ErrorMessage
                {
                    Code = "host.update-host.not-found",
                    Message = "Não foi encontrada uma versão mais recente do ValvaZo"
                };
            }
            
            // When RestartWithNewVersion is false, the new deployment is only deployed, not
            // started, and its Id is still returned.
            if (request.RestartWithNewVersion)
            {
                await _hostManager.StartAsync(updatedDeployment, cancellationToken);
            }

            return updatedDeployment.Id;
        }
    }
}
