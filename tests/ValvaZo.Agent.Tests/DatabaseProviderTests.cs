/*
 * Exercises the agent's endpoint for the Host's database provider: saving a provider with its
 * connection string, reading it back in a masked form, refusing an unknown provider, and reporting
 * per-check connection results. Each test gets a client from the shared AgentFactory.
 * IsOnlineAsync posts to the is-online sub-path and turns the numeric statuses into enum names, so
 * the tests compare text.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using ValvaZo.Agent.Domain.Core;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J9: the Host's database provider, against the PostgreSQL server that .ci/run starts
/// (AGENT_TEST_POSTGRES, else the README's role and database on 127.0.0.1).
/// </summary>
public class DatabaseProviderTests(AgentFactory agent) : IClassFixture<AgentFactory>
{
    private const string Uri = "api/host/settings/database-provider";

    /// <summary>
    /// The environment variable wins. The fallback expects a local server with the agent role,
    /// database and password.
    /// </summary>
    private static readonly string Postgres = Environment.GetEnvironmentVariable("AGENT_TEST_POSTGRES")
        ?? "Host=127.0.0.1;Port=5432;Database=agent;Username=agent;Password=agent";

    [Fact]
    public async Task SetPostgreSqlKeepsItEncryptedAndGetShapesIt()
    {
        var client = agent.CreateClient();
        var put = await client.PutAsJsonAsync(Uri, new { provider = "PostgreSQL", connectionString = Postgres });
        Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);

        var settings = await client.GetFromJsonAsync<JsonElement>(Uri);
        Assert.Equal("PostgreSQL", settings.GetProperty("provider").GetString());
        var shaped = settings.GetProperty("connectionString").GetString();
        Assert.Contains("host=127.0.0.1", shaped);
        // The read-back form lower-cases the keys and empties the password, so it ends with
        // password=; whatever was saved.
        Assert.EndsWith("password=;", shaped);

        using var connection = new SqliteConnection($"Data Source={AgentInstance.GetPath("db", "ValvaZo.Agent.sqlite")};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        // Looks in the agent's own settings table for the Application 1 row holding the saved
        // string. Neither the Host key nor the user name may show in it, so the value is not kept
        // as plain text.
        command.CommandText = "SELECT Value FROM AppSettings WHERE Name = 'ConnectionStrings__PostgreSQL' AND Application = 1";
        var stored = (string)command.ExecuteScalar();
        Assert.DoesNotContain("Host", stored);
        Assert.DoesNotContain("agent", stored);
    }

    [Fact]
    public async Task SqliteWithoutConnectionStringGetsTheDefaultFile()
    {
        var client = agent.CreateClient();
        var put = await client.PutAsJsonAsync(Uri, new { provider = "Sqlite", connectionString = "" });
        Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);

        var settings = await client.GetFromJsonAsync<JsonElement>(Uri);
        Assert.Equal("Sqlite", settings.GetProperty("provider").GetString());
        // An empty string falls back to db/ValvaZo.sqlite under the agent's folder, a file apart
        // from the agent's own ValvaZo.Agent.sqlite.
        Assert.Contains($"data source={AgentInstance.GetPath("db", "ValvaZo.sqlite")}", settings.GetProperty("connectionString").GetString());
    }

    [Fact]
    public async Task UnknownProviderIsRefused()
    {
        var response = await agent.CreateClient().PutAsJsonAsync(Uri, new { provider = "MySql", connectionString = "Server=x" });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var error = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("set-database-settings", error.GetProperty("code").GetString());
        // The refusal carries a general code plus a detail list whose first entry names the
        // provider rule.
        Assert.Equal("set-database-settings.provider-should-be-one-valid", error.GetProperty("details")[0].GetProperty("code").GetString());
    }

    [Fact]
    public async Task IsOnlineReportsTheRunningServer()
    {
        var report = await IsOnlineAsync("PostgreSQL", Postgres);
        Assert.Equal("Success", report["canOpenConnection"]);
        // An in-memory SQLite database needs no server, so every check in its report must pass.
        Assert.All((await IsOnlineAsync("Sqlite", "Data Source=:memory:")).Values, status => Assert.Equal("Success", status));
    }

    /// <summary>
    /// Cases are a wrong password, a connection string with an unrecognised key, closed ports with
    /// 3-second timeouts for two more providers, and a SQLite file in a folder that does not exist.
    /// </summary>
    [Theory]
    [InlineData("PostgreSQL", "{postgres};Password=wrong")]
    [InlineData("PostgreSQL", "Host=127.0.0.1;Databse=agent")]
    [InlineData("SqlServer", "Server=127.0.0.1,9;Database=agent;User Id=agent;Password=agent;Connect Timeout=3")]
    [InlineData("Oracle", "Data Source=127.0.0.1:9/agent;User Id=agent;Password=agent;Connection Timeout=3")]
    [InlineData("Sqlite", "Data Source=/missing-folder/agent.sqlite")]
    public async Task IsOnlineFailsEveryCheckWhenNoConnectionOpens(string provider, string connectionString)
    {
        var report = await IsOnlineAsync(provider, connectionString.Replace("{postgres}", Postgres));
        Assert.All(report.Values, status => Assert.Equal("Fail", status));
    }

    private async Task<Dictionary<string, string>> IsOnlineAsync(string provider, string connectionString)
    {
        var response = await agent.CreateClient().PostAsJsonAsync($"{Uri}/is-online", new { provider, connectionString });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The endpoint answers a map from check name to a number. Casting each number to the
        // status enum gives names such as Success or Fail.
        var statuses = await response.Content.ReadFromJsonAsync<Dictionary<string, int>>();
        return statuses.ToDictionary(pair => pair.Key, pair => ((ValroVo.Agent.Domain.Core.HostSettings.ValueObjects.DatabaseProviderTestConnectionInfoStatus)pair.Value).ToString());
    }
}
