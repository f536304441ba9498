/*
 * Request carrying the provider name to match against the registered testers and the connection
 * string to try.
 */
using MediatR;
using OneOf;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderIsAvailable;

public record GetDatabaseProviderIsAvailableQuery(string Provider, string ConnectionString) : IRequest<OneOf<DatabaseProviderTestConnectionInfo, ErrorMessage>>;
