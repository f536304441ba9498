/*
 * Answers the current-deployment-port query from the host manager without any I/O. It logs the
 * request and returns the listening port when the host is online. When the host is offline, it
 * returns the default OneOf value instead. The ErrorMessage case is never produced, and each
 * result is wrapped in an already completed task.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Host.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeploymentPort
{
    public class GetCurrentDeploymentPortHandler : IRequestHandler<GetCurrentDeploymentPortQuery, OneOf<int?, ErrorMessage>>
    {
        private readonly IHostManager _hostManager;
        private readonly ILogger<GetCurrentDeploymentPortHandler> _logger;

        public GetCurrentDeploymentPortHandler(IHostManager hostManager, ILogger<GetCurrentDeploymentPortHandler> logger)
        {
            _hostManager = hostManager;
            _logger = logger;
        }

        public Task<OneOf<int?, ErrorMessage>> Handle(GetCurrentDeploymentPortQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de Current Deployment Port recebida: {NewLine}{@Request}", Environment.NewLine, request);

            // Because OneOf is a struct, its default value falls into the int? case with no value,
            // so an offline host means "no port" rather than an error.
            if (!_hostManager.IsOnline) return Task.FromResult<OneOf<int?, ErrorMessage>>(default);

            // ListeningPort converts implicitly into the int? case of the result.
            return Task.FromResult<OneOf<int?, ErrorMessage>>(_hostManager.ListeningPort);
        }
    }
}
