namespace ValvaZo.Agent.Application.Core.Common.Dtos;

/// <summary>
/// Error with a code, a message and an optional detailed message, which defaults to null.
/// </summary>
public class ErrorMessage(
    string code,
    string message,
    string detailedMessage = null)
{
    /// <summary>
    /// Parameterless constructor that leaves every field null, so an error can be created empty
    /// and filled through its properties.
    /// </summary>
    public ErrorMessage() : this(null, null)
    {
    }

    public string Code { get; set; } = code;
    public string Message { get; set; } = message;
    public string DetailedMessage { get; set; } = detailedMessage;
}
