/*
 * Creates a security provider API client bound to a given base address.
 */
namespace ValroVo.Agent.Application.Core.Common.SecurityProvider;

public interface IValrelinSecurityProviderApiFactory
{
    IValrelinSecurityProviderApi New(string baseAddress);
}
