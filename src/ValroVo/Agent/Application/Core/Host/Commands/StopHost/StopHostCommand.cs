/*
 * Stops the running host when the command is dispatched through MediatR: the handler logs the
 * request, awaits the host manager's stop and then reports success.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Host.Services;

namespace ValroVo.Agent.Application.Core.Host.Commands.StopHost;

/// <summary>
///     Command to stop current Host instance
/// </summary>
public record StopHostCommand : IRequest<OneOf<bool, ErrorMessage>>;

/// <summary>
///     Job to stop current Host instance
/// </summary>
public class StopHostHandler : IRequestHandler<StopHostCommand, OneOf<bool, ErrorMessage>>
{
    private readonly IHostManager _manager;
    private readonly ILogger<StopHostHandler> _logger;

    public StopHostHandler(IHostManager manager, ILogger<StopHostHandler> logger)
    {
        _manager = manager;
        _logger = logger;
    }

    public async Task<OneOf<bool, ErrorMessage>> Handle(StopHostCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Comando de parada do host recebido: {NewLine}{@Request}", Environment.NewLine,
            request);

        // Any exception from stopping propagates to the caller, and the ErrorMessage branch is
        // never produced here, so a call that completes always yields true.
        await _manager.StopAsync(cancellationToken);

        return true;
    }
}
