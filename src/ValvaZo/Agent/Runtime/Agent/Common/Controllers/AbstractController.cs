using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using OneOf;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using OneOf.Types;

namespace ValvaZo.Agent.Runtime.Agent.Common.Controllers
{
    /// <summary>
    /// Classe que fornece métodos para lidar com solicitações HTTP usando o padrão Mediator.
    /// </summary>
    public class AbstractController : Controller
    {
        /// <summary>
        /// Manipula uma solicitação HTTP assíncrona e retorna o resultado.
        /// </summary>
        /// <typeparam name="T">Tipo de retorno da solicitação.</typeparam>
        /// <param name="request">Solicitação a ser manipulada.</param>
        /// <param name="cancellationToken">Token de cancelamento da solicitação.</param>
        /// <returns>Resultado da solicitação.</returns>
        protected async Task<T> HandleAsync<T>(MediatR.IRequest<T> request, CancellationToken cancellationToken)
        {
            // The mediator is resolved from the current request's services, so scoped handler
            // dependencies share this request's lifetime. If ISender is not registered, this
            // throws.
            var sender = HttpContext.RequestServices.GetRequiredService<ISender>();
            // Forwarding the token lets a handler stop when the client aborts the request.
            return await sender.Send(request, cancellationToken);
        }

    }


}
