using Microsoft.AspNetCore.Mvc.Filters;

using ValroVo.Agent.Provider.EntityFramework;

namespace ValroVo.Agent.Runtime.Agent.Common.Filters;

public class UnitOfWorkAttribute : ActionFilterAttribute
{
    public UnitOfWorkAttribute()
    {
        // A low order runs this filter outside other action filters, so it sees the final status
        // code after they have run.
        Order = -100; // Maior prioridade de execução
    }

    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var dbContext = context.HttpContext.RequestServices.GetRequiredService<AbstractDbContext>();
        var logger = context.HttpContext.RequestServices.GetRequiredService<ILogger<UnitOfWorkAttribute>>();

        await next.Invoke();

        var statusCode = context.HttpContext.Response.StatusCode;
        // Non-success responses skip saving, so tracked changes from a failed request are
        // discarded with the scoped context.
        if (statusCode is >= 200 and <= 299)
        {
            logger.LogInformation("Persistindo alterações no banco de dados");
            await dbContext.SaveChangesAsync();
        }
    }
}
