using Refit;

namespace ValroVo.Agent.Application.Core.Common.SecurityProvider;

/// <summary>
/// Representa uma factory que cria uma instancia da API do Valrelin Security Provider <see cref="ValroVo.Agent.Application.Core.Common.SecurityProvider.IValrelinSecurityProviderApi"/>
/// </summary>
public interface IValrelinSecurityProviderApiFactory
{
    /// <summary>
    /// Cria uma nova instancia de <see cref="IValrelinSecurityProviderApi"/>
    /// </summary>
    IValrelinSecurityProviderApi New(string baseAddress);
}
