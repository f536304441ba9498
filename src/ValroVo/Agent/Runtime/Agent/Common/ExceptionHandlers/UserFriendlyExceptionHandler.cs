/*
 * Turns a UserFriendlyException raised during a request into a 400 response whose JSON body
 * carries its code, messages and error details. Any other exception returns false, so later
 * registered handlers or the default handling deal with it.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;

using ValroVo.Agent.Domain.Core.Common.Exceptions;

namespace ValroVo.Agent.Runtime.Agent.Common.ExceptionHandlers;

public class UserFriendlyExceptionHandler : IExceptionHandler
{
    public async ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
    {
        if (exception is not UserFriendlyException ex)
        {
            return false;
        }

        // A null ErrorDetails is replaced by an empty array, so the body always holds an array.
        var response = new
        {
            Code = ex.Code,
            Message = ex.Message,
            DetailedMessage = ex.DetailedMessage,
            ErrorDetails = (ex.ErrorDetails ?? []).Select(err => new
            {
                Code = err.Code,
                Message = err.Message
            }).ToArray()
        };

        httpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
        await httpContext.Response.WriteAsJsonAsync(response, cancellationToken);
        return true;
    }
}
