using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;

using ValroVo.Agent.Provider.EntityFramework;

namespace ValroVo.Agent.Runtime.Agent.Common.Filters;

public class UnitOfWorkAttribute : ActionFilterAttribute
{
    public UnitOfWorkAttribute()
    {
        // A low order runs this filter outside other action filters, so it sees the final result
        // after they have run.
        Order = -100; // Maior prioridade de execução
    }

    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var dbContext = context.HttpContext.RequestServices.GetRequiredService<AbstractDbContext>();
        var logger = context.HttpContext.RequestServices.GetRequiredService<ILogger<UnitOfWorkAttribute>>();

        var executedContext = await next.Invoke();

        // The response status is still the default 200 here, so the status comes from the action's
        // result. Non-success results and unhandled exceptions skip saving, so tracked changes from a
        // failed request are discarded with the scoped context.
        var statusCode = (executedContext.Result as IStatusCodeActionResult)?.StatusCode ?? context.HttpContext.Response.StatusCode;
        if ((executedContext.Exception is null || executedContext.ExceptionHandled) && statusCode is >= 200 and <= 299)
        {
            logger.LogInformation("Persistindo alterações no banco de dados");
            await dbContext.SaveChangesAsync();
        }
    }
}
