/*
 * Empty MediatR request that GetDatabaseProviderSettingsHandler answers; it carries no parameters,
 * so every instance compares equal.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetDatabaseProviderSettings
{
    public record GetDatabaseProviderSettingsQuery : IRequest<OneOf<DatabaseProviderSettingsResource, ErrorMessage>>
    { }
}
