using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Host.Commands.StartHost;

/// <summary>
/// Representa um comando para inciar um o host do aplicativo, se o Id do deploy que será
/// executado, não for informado, o host será iniciado com o ultimo deploy feito para a Host
/// </summary>
public record StartHostCommand(Guid? DeploymentId) : IRequest<OneOf<bool, ErrorMessage>>;
