/*
 * Holds error payloads that handlers return in the error case of their OneOf results: a code, a
 * localized message and optional detail.
 */
using System.Collections.Generic;

namespace ValvaZo.Agent.Application.Core.Common.Dtos
{
    public class ErrorMessage
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string DetailedMessage { get; set; }

        public ErrorMessage() { }

        /// <summary>
        /// The detailed message is optional and stays null when it is omitted.
        /// </summary>
        public ErrorMessage(string code, string message, string detailedMessage = default)
        {
            Code = code;
            Message = message;
            DetailedMessage = detailedMessage;
        }
    }

    /// <summary>
    /// Extends the base error with a collection of nested errors for results that carry several
    /// causes.
    /// </summary>
    public class ErrorMessageWithDetails : ErrorMessage
    {
        public ICollection<ErrorMessage> Details { get; set; }
    }
}
