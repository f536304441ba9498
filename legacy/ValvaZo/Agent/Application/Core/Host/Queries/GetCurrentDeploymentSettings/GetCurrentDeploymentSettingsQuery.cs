/*
 * Answers the query for the running host's settings by returning the host manager's
 * SettingsSnapshot as a NameValueCollection. Requests are logged as indented JSON and answered
 * with an already finished task.
 */
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Host.Services;

namespace ValvaZo.Agent.Application.Core.Host.Queries.GetCurrentDeploymentSettings
{
    public record GetCurrentDeploymentSettingsQuery : IRequest<OneOf<NameValueCollection, ErrorMessage>>;

    public class GetCurrentDeploymentSettingsHandler : IRequestHandler<GetCurrentDeploymentSettingsQuery, OneOf<NameValueCollection, ErrorMessage>>
    {
        private readonly IHostManager _hostManager;
        private readonly ILogger<GetCurrentDeploymentSettingsHandler> _logger;

        public GetCurrentDeploymentSettingsHandler(
            IHostManager hostManager,
            ILogger<GetCurrentDeploymentSettingsHandler> logger)
        {
            _hostManager = hostManager;
            _logger = logger;
        }
        
        public Task<OneOf<NameValueCollection, ErrorMessage>> Handle(
            GetCurrentDeploymentSettingsQuery request, 
            CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de Current Deployment Settings recebida: {0}{1}",
                System.Environment.NewLine,
                JsonConvert.SerializeObject(request, Formatting.Indented));
            
            // When the host is offline, the typed null goes into the NameValueCollection branch,
            // so callers get success with null rather than an ErrorMessage.
            if (!_hostManager.IsOnline)
            {
                return Task.FromResult<OneOf<NameValueCollection, ErrorMessage>>((NameValueCollection)null);
            }
            
            // The handler returns the object from SettingsSnapshot itself and makes no copy of its
            // own.
            return Task.FromResult<OneOf<NameValueCollection, ErrorMessage>>(_hostManager.SettingsSnapshot);
        }
    }
}
