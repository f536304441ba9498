/*
 * Positional MediatR request: an ApplicationName in, a settings dictionary out.
 */
using MediatR;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
namespace ValroVo.Agent.Application.Core.Common.Queries.GetAllSettingsByApp
{
    public record GetAllSettingsByAppQuery(ApplicationName Application) : IRequest<IDictionary<string, string>>;
}
