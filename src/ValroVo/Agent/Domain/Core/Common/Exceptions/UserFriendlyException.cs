/*
 * Exception carrying an error code with its message, plus an init-only detailed message and a list
 * of code and message pairs.
 */
namespace ValroVo.Agent.Domain.Core.Common.Exceptions;

public class UserFriendlyException(string code, string message) : Exception(message)
{
	/// <summary>
	/// Gets error code property.
	/// </summary>
	public string Code { get; } = code;

	public string DetailedMessage { get; init; }

	public IEnumerable<ErrorDetailed> ErrorDetails { get; init; }
}

public record ErrorDetailed(string Code, string Message);
