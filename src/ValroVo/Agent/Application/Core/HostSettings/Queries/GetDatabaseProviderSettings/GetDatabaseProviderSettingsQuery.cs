/*
 * Parameterless request for the stored database provider and its connection string with the
 * password cleared.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderSettings;

public record GetDatabaseProviderSettingsQuery : IRequest<OneOf<DatabaseProviderSettingsResource, ErrorMessage>>;
