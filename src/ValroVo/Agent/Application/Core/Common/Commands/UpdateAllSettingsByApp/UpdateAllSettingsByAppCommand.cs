/*
 * Requests a full replacement of one application's settings with the given key-value map.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using MediatR;

namespace ValroVo.Agent.Application.Core.Common.Commands.UpdateAllSettingsByApp
{
    public record UpdateAllSettingsByAppCommand(ApplicationName ApplicationName, IDictionary<string, string>? Settings) : IRequest<Unit>
    {
        public ApplicationName ApplicationName { get; init; } = ApplicationName;
        /// <summary>
        /// A null map becomes empty, which the full-replace handler treats as removing every stored
        /// setting of the application.
        /// </summary>
        public IDictionary<string, string> Settings { get; } = Settings ?? new Dictionary<string, string>();
    }
}
