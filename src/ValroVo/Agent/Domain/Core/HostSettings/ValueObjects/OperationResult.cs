/*
 * Carries a success flag and a message as one immutable value.
 */
namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public record OperationResult(bool IsSuccess, string Message)
{
}
