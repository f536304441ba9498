/*
 * Requests, through MediatR, a check of a database provider and connection string, answered by
 * per-capability statuses or an ErrorMessage.
 */
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using MediatR;
using OneOf;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderIsAvailable
{
    public record GetDatabaseProviderIsAvailableQuery : IRequest<OneOf<DatabaseProviderTestConnectionInfo, ErrorMessage>>
    {
        /// <summary>
        /// Both values are stored exactly as given, with no null or empty check, and stay settable
        /// afterwards.
        /// </summary>
        public GetDatabaseProviderIsAvailableQuery(string provider, string connectionString)
        {
            Provider = provider;
            ConnectionString = connectionString;
        }

        public string Provider { get; set; }
        public string ConnectionString { get; set; }
    }
}
