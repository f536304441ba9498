/*
 * Pairs a token type with its access token string.
 */
namespace ValroVo.Agent.Application.Core.HostSettings.Dtos;

public record TokenInfoResponse(string Type, string AccessToken);
