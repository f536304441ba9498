/*
 * Error that also carries a collection of nested ErrorMessage entries.
 */
using System.Collections.Generic;

namespace ValvaZo.Agent.Application.Core.Common.Dtos;

public class ErrorMessageWithDetails : ErrorMessage
{
    public ICollection<ErrorMessage> Details { get; set; }
}
