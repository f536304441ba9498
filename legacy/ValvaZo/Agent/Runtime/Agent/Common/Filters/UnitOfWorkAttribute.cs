using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ValvaZo.Agent.Provider.EntityFramework;

namespace ValvaZo.Agent.Runtime.Agent.Common.Filters;

public class UnitOfWorkAttribute : ActionFilterAttribute
{
    public UnitOfWorkAttribute()
    {
        // A negative order runs this before filters with the default order, so it wraps them.
        Order = -100;
    }

    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var dbContext = context.HttpContext.RequestServices.GetRequiredService<AbstractDbContext>();
        var logger = context.HttpContext.RequestServices.GetRequiredService<ILogger<UnitOfWorkAttribute>>();

        var executedContext = await next();

        // The response status is still the default 200 here, so the status comes from the action's
        // result. A non-2xx result or an unhandled exception leaves the tracked changes unsaved by
        // this filter.
        var statusCode = (executedContext.Result as IStatusCodeActionResult)?.StatusCode ?? context.HttpContext.Response.StatusCode;
        if ((executedContext.Exception is null || executedContext.ExceptionHandled) && statusCode is >= 200 and <= 299)
        {
            logger.LogInformation("Persistindo alterações no banco de dados");
            await dbContext.SaveChangesAsync();
        }
    }
}
