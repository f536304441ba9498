/*
 * Checks how the agent splits its API between a public and an internal OpenAPI document, reading
 * each swagger.json and reducing it to sorted "METHOD path" strings.
 */
using System.Text.Json;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J3: the API docs, public and internal.
/// </summary>
public class SwaggerTests(AgentFactory agent) : IClassFixture<AgentFactory>
{
    private const string Settings = "/api/agent/v1/applications/{applicationName}/settings";

    [Fact]
    public async Task PublicDocumentHoldsTheSettingsApiAndInternalTheRest()
    {
        var client = agent.CreateClient();
        var page = await client.GetAsync("api/agent/swagger/index.html");
        Assert.Equal(System.Net.HttpStatusCode.OK, page.StatusCode);

        // Written in the order Order() produces, because Assert.Equal compares the arrays element
        // by element; any extra public operation fails the test.
        string[] publicOperations =
        [
            $"DELETE {Settings}/{{settingKey}}", $"GET {Settings}", $"PATCH {Settings}", $"PUT {Settings}"
        ];
        Assert.Equal(publicOperations, await OperationsAsync(client, "public"));

        var internalOperations = await OperationsAsync(client, "internal");
        Assert.Contains("GET /api/instance", internalOperations);
        Assert.Contains("POST /api/update-manager/search", internalOperations);
        Assert.Contains("POST /api/host/manager/start", internalOperations);
        Assert.Contains("PUT /api/host/settings/database-provider", internalOperations);
        // Nothing under the public versioned route may appear in the internal document.
        Assert.DoesNotContain(internalOperations, operation => operation.Contains("/api/agent/v1/"));
    }

    private static async Task<string[]> OperationsAsync(HttpClient client, string document)
    {
        // Each property under paths is a route, and each of its properties is treated as an HTTP
        // method, uppercased to match the expected strings.
        var json = await client.GetFromJsonAsync<JsonElement>($"api/agent/swagger/{document}/swagger.json");
        return json.GetProperty("paths").EnumerateObject()
            .SelectMany(path => path.Value.EnumerateObject().Select(method => $"{method.Name.ToUpperInvariant()} {path.Name}"))
            .Order()
            .ToArray();
    }
}
