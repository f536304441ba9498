using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.FinishHostSettings;

/// <summary>
///     Command to finish ValroVo host configuration
/// </summary>
/// <param name="Data">FinishHostSettings Request data</param>
public record FinishHostSettingsCommand(FinishHostSettingsRequest Data) : IRequest<FinishHostSettingsResponse>;
