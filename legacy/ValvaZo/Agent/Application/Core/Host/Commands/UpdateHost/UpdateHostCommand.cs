using System;
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValvaZo.Agent.Application.Core.Host.Commands.UpdateHost
{
    /// <summary>
    /// Comando para verificar atualizações do host 
    /// </summary>
    public record UpdateHostCommand : IRequest<OneOf<Guid, ErrorMessage>>
    {
        /// <summary>
        /// When true, a newly found deployment is started right away; when false it is only
        /// deployed.
        /// </summary>
        public bool RestartWithNewVersion { get; set; }
    }
}
