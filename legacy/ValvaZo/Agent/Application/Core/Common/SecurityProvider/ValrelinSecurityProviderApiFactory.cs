/*
 * Builds Refit clients for the security provider API at any base address, all sharing one
 * Newtonsoft-based serializer setting.
 */
using Refit;

namespace ValvaZo.Agent.Application.Core.Common.SecurityProvider
{
    public class ValrelinSecurityProviderApiFactory : IValrelinSecurityProviderApiFactory
    {
        /// <summary>
        /// The settings are static, so every client created here reuses the same instance.
        /// </summary>
        private static readonly RefitSettings Settings = new(new NewtonsoftJsonContentSerializer());

        public IValrelinSecurityProviderApi New(string baseAddress) => RestService.For<IValrelinSecurityProviderApi>(baseAddress, Settings);
    }
}
