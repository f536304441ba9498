/*
 * Extension that joins an exception's message with those of each nested InnerException, outermost
 * first, one per line; e.g. A wrapping B yields A, newline, B. Null yields an empty string.
 */
using System.Text;

namespace ValroVo.Agent.Application.Core
{
    public static class ExceptionHelpers
    {
        public static string GetAllMessages(this Exception exception)
        {
            if (exception is null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder(exception.Message);

            while (exception.InnerException is not null)
            {
                sb.AppendLine();
                sb.Append(exception.InnerException.Message);

                exception = exception.InnerException;
            }

            return sb.ToString();
        }
    }
}
