/*
 * Exercises the per-application settings API. Each test builds its own AgentFactory instead of
 * sharing one, so disposing a factory and creating another acts as a restart. Requests run in
 * sequence, and each read checks the whole map the previous writes left.
 */
using System.Net;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J4: the public settings API of each application.
/// </summary>
public class SettingsTests
{
    private const string Core = "api/agent/v1/applications/valrovo-core/settings";
    private const string Agent = "api/agent/v1/applications/agent/settings";

    [Fact]
    public async Task ReplaceMergeDeleteAndKeepAcrossRestart()
    {
        using (var agent = new AgentFactory())
        {
            var client = agent.CreateClient();
            // PUT replaces the whole map, so the read must hold exactly A and B.
            Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync(Core, Map(("A", "1"), ("B", "2")))).StatusCode);
            Assert.Equal(Map(("A", "1"), ("B", "2")), await GetAsync(client, Core));

            // PATCH merges: B is overwritten with 3, C is added, and A, absent from the body,
            // survives.
            Assert.Equal(HttpStatusCode.NoContent, (await client.PatchAsJsonAsync(Core, Map(("B", "3"), ("C", "4")))).StatusCode);
            Assert.Equal(Map(("A", "1"), ("B", "3"), ("C", "4")), await GetAsync(client, Core));

            Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{Core}/C")).StatusCode);
            Assert.Equal(Map(("A", "1"), ("B", "3")), await GetAsync(client, Core));

            // These final writes are the state the restarted factory must see; the PUT with only A
            // drops B, checking replace semantics once more.
            await client.PutAsJsonAsync(Core, Map(("A", "9")));
            await client.PutAsJsonAsync(Agent, Map(("Z", "1")));
        }

        using (var restarted = new AgentFactory())
        {
            var client = restarted.CreateClient();
            Assert.Equal(Map(("A", "9")), await GetAsync(client, Core));
            Assert.Equal(Map(("Z", "1")), await GetAsync(client, Agent));
        }
    }

    [Fact]
    public async Task OldApplicationNameReachesTheHostSettings()
    {
        using var agent = new AgentFactory();
        var client = agent.CreateClient();
        // valvazo is accepted as an alias, and the value written through it is read back under
        // valrovo-core.
        await client.PutAsJsonAsync("api/agent/v1/applications/valvazo/settings", Map(("Old", "1")));
        Assert.Equal(Map(("Old", "1")), await GetAsync(client, Core));
    }

    [Fact]
    public async Task SensitiveValuesAreMaskedWhenRead()
    {
        using var agent = new AgentFactory();
        var client = agent.CreateClient();
        var put = await client.PutAsJsonAsync(Agent, Map(("SmtpPassword", "secret-1"), ("ConnectionStrings__Extra", "Host=x"), ("Plain", "1")));
        Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
        // Password and connection-string keys come back as *** while the plain key is returned as
        // written; the PUT itself still succeeds with 204.
        Assert.Equal(Map(("SmtpPassword", "***"), ("ConnectionStrings__Extra", "***"), ("Plain", "1")), await GetAsync(client, Agent));
    }

    [Fact]
    public async Task UnknownApplicationIsNotFoundForEveryVerb()
    {
        using var agent = new AgentFactory();
        var client = agent.CreateClient();
        const string unknown = "api/agent/v1/applications/other/settings";
        // Every verb, including DELETE of a single key, answers 404 for an application name the
        // agent does not know.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(unknown)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync(unknown, Map(("A", "1")))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PatchAsJsonAsync(unknown, Map(("A", "1")))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"{unknown}/A")).StatusCode);
    }

    /// <summary>
    /// ToDictionary throws on a repeated key, so each call must pass distinct keys.
    /// </summary>
    private static Dictionary<string, string> Map(params (string Key, string Value)[] pairs)
        => pairs.ToDictionary(pair => pair.Key, pair => pair.Value);

    private static async Task<Dictionary<string, string>> GetAsync(HttpClient client, string uri)
        => await client.GetFromJsonAsync<Dictionary<string, string>>(uri);
}
