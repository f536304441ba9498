/*
 * Registers Swashbuckle generation of two OpenAPI documents, "public" and "internal", decides
 * which actions land in each, tags actions by their route path, and loads XML doc files found
 * beside the app binaries.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ValroVo.Agent.Runtime.Agent.Dependencies;

public static class SwaggerDependencies
{
    public static IServiceCollection AddSwaggerDependencies(this IServiceCollection services)
    {
        return services.AddSwaggerGen(options =>
        {
            options.SwaggerDoc("public", new OpenApiInfo
            {
                Title = "APIs públicas para integrações"
            });
            options.SwaggerDoc("internal", new OpenApiInfo
            {
                Title = "APIs internas"
            });

            options.DocInclusionPredicate(DocInclusionPredicate);
            options.TagActionsBy(TagActionsBy);

            // Every *.xml file in the base directory is loaded, with controller-level XML comments
            // left out.
            var xmlDocs = Directory.GetFiles(AppContext.BaseDirectory, "*.xml");
            foreach (var xmlDoc in xmlDocs)
            {
                options.IncludeXmlComments(xmlDoc, includeControllerXmlComments: false);
            }
        });

        // Actions without an HTTP method appear in no document; an action with no group name goes
        // only to "internal", so a null group asked for "public" yields false.
        bool DocInclusionPredicate(string name, ApiDescription description)
            => description.HttpMethod != null && (
                description.GroupName == name ||
                description.GroupName == null && name == "internal"
            );

        IList<string> TagActionsBy(ApiDescription description)
        {
            string[] nodes = (description.RelativePath ?? string.Empty)
                .Split("/")
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray();

            // The tag is built from the second and third non-empty path segments:
            // "api/host/manager/start" gives "host/manager", and an empty path gives one empty
            // tag.
            return Tagify(nodes.Skip(1).Take(2));
        }

        string[] Tagify(IEnumerable<string> nodes) => [string.Join('/', nodes)];
    }
}
