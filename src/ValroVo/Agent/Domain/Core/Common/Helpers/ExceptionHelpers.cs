/*
 * Joins the message of an exception and of each inner exception, outermost first and one per line,
 * while a null exception gives an empty string.
 */
using System.Text;

namespace ValroVo.Agent.Domain.Core.Common.Helpers;

public static class ExceptionHelpers
{
	public static string GetAllMessages(this Exception exception)
	{
		if (exception == null)
		{
			return string.Empty;
		}

		var stringBuilder = new StringBuilder(exception.Message);

		for (; exception.InnerException != null; exception = exception.InnerException)
		{
			stringBuilder.AppendLine();
			stringBuilder.Append(exception.InnerException.Message);
		}

		return stringBuilder.ToString();
	}
}
