/*
 * MediatR request naming the ApplicationName whose update history is wanted; its reply is a
 * history list or an ErrorMessage.
 */
using MediatR;
using OneOf;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetAllAppUpdateHistory
{
    public record GetAllAppUpdateHistoryQuery : IRequest<OneOf<IEnumerable<AppUpdateHistoryResource>, ErrorMessage>>
    {
        public GetAllAppUpdateHistoryQuery(ApplicationName application)
        {
            Application = application;
        }

        public ApplicationName Application { get; set; }
    }
}
