/*
 * Names the application whose update history GetAllAppUpdateHistoryHandler reads; the reply is
 * either the mapped history entries or an ErrorMessage.
 */
using MediatR;
using OneOf;
using System.Collections.Generic;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Application.Core.Common.Queries.GetAllAppUpdateHistory
{
    public record GetAllAppUpdateHistoryQuery(ApplicationName Application) : 
        IRequest<OneOf<IEnumerable<AppUpdateHistoryResource>, ErrorMessage>>;
}
