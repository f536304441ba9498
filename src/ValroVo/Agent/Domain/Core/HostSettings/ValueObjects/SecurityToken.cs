/*
 * Pairs a token type with its access token, compared by value.
 */
namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public record SecurityToken(string Type, string AccessToken)
{
}
