/*
 * Answers whether a database provider is reachable by picking the registered connection tester
 * whose DatabaseProvider matches the request and running it against the given connection string.
 * When no tester matches, it returns DatabaseProviderTestConnectionInfo.Default instead of an
 * error.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderIsAvailable;

public class GetDatabaseProviderIsAvailableHandler(IEnumerable<IDatabaseProviderConnectionTester> testers, ILogger<GetDatabaseProviderIsAvailableHandler> logger) : IRequestHandler<GetDatabaseProviderIsAvailableQuery, OneOf<DatabaseProviderTestConnectionInfo, ErrorMessage>>
{
    private readonly IEnumerable<IDatabaseProviderConnectionTester> _testers = testers;
    private readonly ILogger<GetDatabaseProviderIsAvailableHandler> _logger = logger;

    public Task<OneOf<DatabaseProviderTestConnectionInfo, ErrorMessage>> Handle(GetDatabaseProviderIsAvailableQuery request, CancellationToken cancellationToken)
    {
        // Only the provider is logged, so the connection string stays out of the log entry.
        _logger.LogInformation("Query de verificação se provedor de banco de dados esta online: {@Request}", new { request.Provider });
        // Matching is exact string equality. When several testers share a provider, the first one
        // enumerated wins.
        var tester = _testers.FirstOrDefault(x => x.DatabaseProvider == request.Provider);
        return tester is null
            ? Task.FromResult<OneOf<DatabaseProviderTestConnectionInfo, ErrorMessage>>(DatabaseProviderTestConnectionInfo.Default)
            : Task.FromResult<OneOf<DatabaseProviderTestConnectionInfo, ErrorMessage>>(tester.TestConnection(request.ConnectionString));
    }
}
