/*
 * Requests a partial update of one application's settings: listed keys are written, unlisted ones
 * stay as stored.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using MediatR;

namespace ValroVo.Agent.Application.Core.Common.Commands.UpdateSettingsByApp
{
    public record UpdateSettingsByAppCommand(ApplicationName ApplicationName, IDictionary<string, string>? Settings) : IRequest<Unit>
    {
        public ApplicationName ApplicationName { get; init; } = ApplicationName;
        /// <summary>
        /// A null map becomes empty, so the handler then writes nothing.
        /// </summary>
        public IDictionary<string, string> Settings { get; } = Settings ?? new Dictionary<string, string>();
    }
}
