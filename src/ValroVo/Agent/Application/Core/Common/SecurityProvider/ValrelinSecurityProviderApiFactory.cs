/*
 * Builds Refit clients for the security provider API at a given base address; all of them share
 * one static settings object that serializes content with System.Text.Json.
 */
using Refit;

namespace ValroVo.Agent.Application.Core.Common.SecurityProvider;

/// <summary>
/// Default implementation of <see cref="ValroVo.Agent.Application.Core.Common.SecurityProvider.IValrelinSecurityProviderApiFactory"/>
/// </summary>
public class ValrelinSecurityProviderApiFactory : IValrelinSecurityProviderApiFactory
{
    private static readonly RefitSettings s_settings = new()
    {
        ContentSerializer = new SystemTextJsonContentSerializer()
    };
        
    /// <inheritdoc />
    public IValrelinSecurityProviderApi New(string baseAddress)
    {
        // Each call asks Refit for a client bound to the given address.
        return RestService.For<IValrelinSecurityProviderApi>(baseAddress, s_settings);
    }
}
