/*
 * Turns a domain OperationResult into a response status by copying its success flag and optional
 * message.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Dtos;

public record FinishHostSettingsStatus(bool IsSuccess, string? Message)
{
    public static FinishHostSettingsStatus Map(OperationResult operationResult) =>
        new(operationResult.IsSuccess, operationResult.Message);
}
