/*
 * Carries the application and the single setting key that a delete request removes; MediatR routes
 * it to its handler.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using MediatR;

namespace ValroVo.Agent.Application.Core.Common.Commands.DeleteSetting
{
    public record DeleteSettingCommand(ApplicationName ApplicationName, string SettingKey) : IRequest<Unit>
    {
        public ApplicationName ApplicationName { get; init; } = ApplicationName;
        public string SettingKey { get; init; } = SettingKey;
    }
}
