/*
 * Handles the MediatR command that stops the host. It logs the request as indented JSON, awaits
 * the host manager's stop with the caller's cancellation token, and reports true once that call
 * completes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Host.Services;

namespace ValvaZo.Agent.Application.Core.Host.Commands.StopHost
{
    /// <summary>
    /// Carries no data, so its logged JSON is an empty object.
    /// </summary>
    public record StopHostCommand() : IRequest<OneOf<bool, ErrorMessage>>;

    public class StopHostHandler : IRequestHandler<StopHostCommand, OneOf<bool, ErrorMessage>>
    {
        private readonly IHostManager _manager;
        private readonly ILogger<StopHostHandler> _logger;

        public StopHostHandler(IHostManager manager, ILogger<StopHostHandler> logger)
        {
            _manager = manager;
            _logger = logger;
        }
        
        public async Task<OneOf<bool, ErrorMessage>> Handle(
            StopHostCommand request, 
            CancellationToken cancellationToken)
        {
            _logger.LogInformation("Comando de parada do host recebido: {0}{1}",
                Environment.NewLine,
                JsonConvert.SerializeObject(request, Formatting.Indented));

            // An exception from StopAsync propagates to the caller. This handler never produces
            // the ErrorMessage branch of the result.
            await _manager.StopAsync(cancellationToken);
            return true;
        }
    }
}
