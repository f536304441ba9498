/*
 * Reads the agent's instance info whole and then through each single-value path, and checks that a
 * cross-site request gets no CORS header.
 */
using System.Text.Json;
using ValvaZo.Agent.Domain.Core;
using ValvaZo.Agent.Domain.Core.Agent;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J2: instance info, whole and value by value.
/// </summary>
public class InstanceTests(AgentFactory agent) : IClassFixture<AgentFactory>
{
    [Fact]
    public async Task InstanceInfoAndEachValue()
    {
        var client = agent.CreateClient();

        var all = await client.GetFromJsonAsync<JsonElement>("api/instance");
        // The work directory is the test output folder, and the platform is expected to be Linux.
        Assert.Equal(AppContext.BaseDirectory, all.GetProperty("workDir").GetString());
        Assert.Equal((int)EAgentPlatform.Linux, all.GetProperty("platform").GetInt32());
        var id = all.GetProperty("id").GetGuid();
        // The id must match the text stored in db/installation-id.config.
        Assert.Equal(File.ReadAllText(AgentInstance.GetPath("db", "installation-id.config")), id.ToString());
        Assert.False(string.IsNullOrEmpty(all.GetProperty("version").GetString()));

        Assert.Equal(AppContext.BaseDirectory, await client.GetStringAsync("api/instance/work-directory"));
        Assert.Equal(id, await client.GetFromJsonAsync<Guid>("api/instance/installation-id"));
        Assert.Equal((int)EAgentPlatform.Linux, await client.GetFromJsonAsync<int>("api/instance/platform"));
        Assert.Equal(all.GetProperty("version").GetString(), await client.GetStringAsync("api/instance/version"));
    }

    [Fact]
    public async Task AnotherSiteMayNotReadTheInstance()
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "api/instance");
        request.Headers.Add("Origin", "https://example.com");
        using var response = await agent.CreateClient().SendAsync(request);
        Assert.True(response.IsSuccessStatusCode);
        // The request still succeeds, but without Access-Control-Allow-Origin a browser page from
        // another origin cannot read the answer.
        Assert.False(response.Headers.Contains("Access-Control-Allow-Origin"));
    }
}
