/*
 * Implements the security-provider API interface by handing every call to Refit's request builder.
 * Each method packs its arguments into an object array and asks the builder for a function, keyed
 * by method name and parameter types. It runs that function with the shared HttpClient and casts
 * the returned task to its declared result type. The client and builder are set once in the
 * constructor and shared by all calls.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Net.Http;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Serialization;
namespace Refit.Implementation
{
    using System;
    using System.Diagnostics;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;

    using ValroVo.Agent.Application.Core.Common.SecurityProvider;
    using ValroVo.Agent.Application.CoreRefitInternalGenerated;

    /// <summary>
    /// A container for the generated refit implementation.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [Preserve]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Reflection.Obfuscation(Exclude = true)]
    internal static class Generated
    {
        /// <summary>
        /// Empty module initializer that runs when the module loads; its DynamicDependency
        /// attribute tells the trimmer to keep every member of the containing class, nested
        /// implementation included.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(Generated))]
        public static void Initialize() {
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        [DebuggerNonUserCode]
        [Preserve]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Reflection.Obfuscation(Exclude = true)]
        class ValroVoAgentApplicationCoreCommonSecurityProviderIValrelinSecurityProviderApi : global::ValroVo.Agent.Application.Core.Common.SecurityProvider.IValrelinSecurityProviderApi
        {
            
            /// <inheritdoc />
            public HttpClient Client { get; }

            /// <summary>
            /// Maps a method name plus parameter types to a function that performs the HTTP call;
            /// every method below goes through it.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public ValroVoAgentApplicationCoreCommonSecurityProviderIValrelinSecurityProviderApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<ApiResponse<global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenResponse>> CreateTokenAsync(global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenRequest query, global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenRequest body)
            {
                // Arguments go in declaration order, matching the type array on the next line,
                // because the builder's function receives them positionally.
                var arguments = new object[] { query, body };
                // The type array selects the method by signature. Both parameters have the same
                // type, so only their order tells the query from the body.
                var func = requestBuilder.BuildRestResultFuncForMethod("CreateTokenAsync", new Type[] { typeof(global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenRequest), typeof(global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenRequest) });
                // The builder's function returns an untyped object, so the cast must match what
                // the builder produces or it throws at runtime. ConfigureAwait(false) skips
                // resuming on the caller's synchronization context.
                return await (Task<ApiResponse<global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenResponse>>)func(Client, arguments).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<IApiResponse> GetUsersAsync()
            {
                // Empty argument and type arrays select the parameterless signature.
                var arguments = new object[] {  };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUsersAsync", new Type[] {  });
                // Result is the non-generic response interface, so no typed body is requested.
                return await (Task<IApiResponse>)func(Client, arguments).ConfigureAwait(false);
            }

            /// <inheritdoc />
            async Task<ApiResponse<global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenResponse>> global::ValroVo.Agent.Application.Core.Common.SecurityProvider.IValrelinSecurityProviderApi.CreateTokenAsync(global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenRequest query, global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenRequest body)
            {
                // Explicit interface implementation with the same body as the public method, so
                // calls through the interface and through the class take the same builder path.
                var arguments = new object[] { query, body };
                var func = requestBuilder.BuildRestResultFuncForMethod("CreateTokenAsync", new Type[] { typeof(global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenRequest), typeof(global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenRequest) });
                return await (Task<ApiResponse<global::ValroVo.Agent.Application.Core.Common.SecurityProvider.CreateTokenResponse>>)func(Client, arguments).ConfigureAwait(false);
            }

            /// <inheritdoc />
            async Task<IApiResponse> global::ValroVo.Agent.Application.Core.Common.SecurityProvider.IValrelinSecurityProviderApi.GetUsersAsync()
            {
                // Same as the public GetUsersAsync, reached through the interface.
                var arguments = new object[] {  };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetUsersAsync", new Type[] {  });
                return await (Task<IApiResponse>)func(Client, arguments).ConfigureAwait(false);
            }
        }
    }
}
#pragma warning restore 1591

namespace ValroVo.Agent.Application.CoreRefitInternalGenerated
{
    /// <summary>
    /// Marker attribute with no behaviour of its own; the class above applies it as [Preserve], and
    /// its usage allows nearly every member kind.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Public fields can be set as named arguments, e.g. [Preserve(AllMembers = true)].
        /// </summary>
        public bool AllMembers;

        public bool Conditional;
    }
}
