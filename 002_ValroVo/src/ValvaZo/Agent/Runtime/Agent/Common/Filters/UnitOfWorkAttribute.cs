using Microsoft.AspNetCore.Mvc.Filters;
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

        await next();

        var statusCode = context.HttpContext.Response.StatusCode;

        // A non-2xx status leaves the tracked changes unsaved by this filter.
        if (statusCode is >= 200 and <= 299)
        {
            logger.LogInformation("Persistindo alterações no banco de dados");
            await dbContext.SaveChangesAsync();
        }
    }
}
