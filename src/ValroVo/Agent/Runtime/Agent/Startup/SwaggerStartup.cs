/*
 * Serves the agent's OpenAPI documents and Swagger UI under the api/agent/swagger prefix, with the
 * UI offering a public and an internal document to pick from.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using ConfigurationExtensions = Microsoft.Extensions.Configuration.ConfigurationExtensions;

namespace ValroVo.Agent.Runtime.Agent.Startup;

public static class SwaggerStartup
{
    /// <summary>
    /// Accessible: 
    ///    /api/agent/swagger/index.html
    ///    /api/agent/swagger/{documentName}/swagger.json
    /// </summary>
    public static IApplicationBuilder UseSwaggerStartup(this IApplicationBuilder builder, IConfiguration configuration)
    {
        builder.UseSwagger(swaggerOptions =>
        {
            // The {documentName} segment must match the names given to GetSwaggerEndpoint, so
            // "public" is served at api/agent/swagger/public/swagger.json.
            swaggerOptions.RouteTemplate = "api/agent/swagger/{documentName}/swagger.{json|yaml}";
        });

        builder.UseSwaggerUI(c =>
        {
            c.RoutePrefix = "api/agent/swagger";
            c.SwaggerEndpoint(GetSwaggerEndpoint("public"), "APIs públicas para integrações");
            c.SwaggerEndpoint(GetSwaggerEndpoint("internal"), "APIs internas");
        });

        return builder;
    }

    private static string GetSwaggerEndpoint(string documentName)
    {
        // Relative path, resolved against the UI page under api/agent/swagger; "internal" gives
        // internal/swagger.json.
        return $"{documentName}/swagger.json";
    }
}
