/*
 * Checks whether the license server is reachable by opening a TCP connection to the host and port
 * carried in the query. On success the handler returns true, and the connection closes as soon as
 * the using scope ends. Any exception, such as an unresolvable host, a refused connection, or a
 * null settings object or Port, becomes an ErrorMessage carrying the exception text, so false is
 * never returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Extensions;
using ValvaZo.Agent.Domain.Core.Common.Repositories;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetLicenseServiceIsAvaliable
{
    public class GetLicenseServiceIsAvaliableHandler : IRequestHandler<GetLicenseServiceIsAvaliableQuery, OneOf<bool, ErrorMessage>>
    {
        private readonly ILogger<GetLicenseServiceIsAvaliableHandler> _logger;

        public GetLicenseServiceIsAvaliableHandler
        (
            ILogger<GetLicenseServiceIsAvaliableHandler> logger
        )
        {
            _logger = logger;
        }

        public async Task<OneOf<bool, ErrorMessage>> Handle(GetLicenseServiceIsAvaliableQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de verificação se License Server do Host esta online: {0}{1}", Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
            try
            {
                using TcpClient client = new(request.LicenseServerSettingsResource.HostName, request.LicenseServerSettingsResource.Port.Value);
                return true;
            }
            catch (Exception ex)
            {
                return new ErrorMessage()
                {
                    Code = "is-online.license-server-host-error",
                    Message = ex.Message
                };
            }
        }
    }
}
