/*
 * Covers the agent's settings for the Host: its port, the manual and discoverable security
 * provider, and the licence server check. The discoverable provider also rewrites the Host's own
 * settings (URLS and the Kestrel certificate paths). The tests therefore read those back through
 * the applications settings path and check that a refused request leaves them and the port as they
 * were. Discoverable builds the shared request body and WriteCertificate makes PEM files for it.
 * The licence server checks use either a port from FreePort that the tests never listen on or a
 * live TcpListener.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using ValvaZo.Agent.Domain.Core;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J10-J13: the Host's port, security provider (manual and discoverable) and licence server check.
/// </summary>
public class HostSettingsTests(AgentFactory agent) : IClassFixture<AgentFactory>
{
    private const string Settings = "api/host/settings";
    private const string HostSettings = "api/agent/v1/applications/valrovo-core/settings";

    [Fact]
    public async Task HostPortIsTheDefaultUntilTheDiscoverableProviderSetsIt()
    {
        var client = agent.CreateClient();
        // With both URL settings removed, the Host port falls back to 7017.
        await client.DeleteAsync($"{HostSettings}/URLS");
        await client.DeleteAsync($"{HostSettings}/ASPNETCORE_URLS");
        Assert.Equal(7017, await client.GetFromJsonAsync<int>($"{Settings}/app-port"));

        // Setting the discoverable provider with port 8123 makes that the Host port that app-port
        // reports.
        var put = await client.PutAsJsonAsync($"{Settings}/security-provider-discoverable", Discoverable(port: 8123));
        Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
        Assert.Equal(8123, await client.GetFromJsonAsync<int>($"{Settings}/app-port"));
    }

    [Fact]
    public async Task ManualSecurityProviderIsStoredAndReadBack()
    {
        var client = agent.CreateClient();
        var provider = new Dictionary<string, string>
        {
            ["issuer"] = "http://127.0.0.1:5100",
            ["createTokenEndpoint"] = "http://127.0.0.1:5100/token",
            ["jwksEndpoint"] = "http://127.0.0.1:5100/jwks",
            ["apiBaseUrl"] = "http://127.0.0.1:5100/api",
            ["adminUsername"] = "admin",
            ["displayName"] = "Provedor"
        };
        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"{Settings}/security-provider", provider)).StatusCode);
        Assert.Equal(provider, await client.GetFromJsonAsync<Dictionary<string, string>>($"{Settings}/security-provider"));

        // Only issuer and jwksEndpoint break rules; the changed displayName is valid. The whole
        // request is still refused, so the stored provider below is the first one.
        var invalid = new Dictionary<string, string>(provider) { ["issuer"] = "", ["jwksEndpoint"] = "not-a-url", ["displayName"] = "Outro" };
        var response = await client.PutAsJsonAsync($"{Settings}/security-provider", invalid);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var codes = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("details").EnumerateArray()
            .Select(detail => detail.GetProperty("code").GetString()).ToArray();
        // Codes come in this order, one per broken rule, each prefixed with the operation name.
        Assert.Equal(["set-host-settings-security-provider.issuer-should-not-be-null-or-empty",
            "set-host-settings-security-provider.jwks-endpoint-should-be-valid"], codes);
        Assert.Equal(provider, await client.GetFromJsonAsync<Dictionary<string, string>>($"{Settings}/security-provider"));
    }

    [Fact]
    public async Task DiscoverableProviderSetsPortCertificateAndPublicUriForTheHost()
    {
        var client = agent.CreateClient();
        var (certificate, key) = WriteCertificate();
        var put = await client.PutAsJsonAsync($"{Settings}/security-provider-discoverable",
            Discoverable(port: 8123, sslCertificate: new { path = certificate, keyPath = key }, publicValroVoUri: "http://valrovo.local"));
        Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);

        var read = await client.GetFromJsonAsync<JsonElement>($"{Settings}/security-provider-discoverable");
        Assert.Equal("http://127.0.0.1:5100", read.GetProperty("issuer").GetString());
        Assert.Equal("admin", read.GetProperty("adminUsername").GetString());
        Assert.Equal("Provedor", read.GetProperty("displayName").GetString());
        // The discovery endpoint read back is the one Discoverable sends by default.
        Assert.Equal("http://127.0.0.1:5100/.well-known/openid-configuration", read.GetProperty("discoveryEndpoint").GetString());
        Assert.Equal(8123, read.GetProperty("port").GetInt32());
        Assert.Equal(certificate, read.GetProperty("sslCertificate").GetProperty("path").GetString());
        Assert.Equal(key, read.GetProperty("sslCertificate").GetProperty("keyPath").GetString());
        Assert.Equal("https://valrovo.local", read.GetProperty("publicValroVoUri").GetString());

        var host = await client.GetFromJsonAsync<Dictionary<string, string>>(HostSettings);
        Assert.Equal("https://*:8123", host["URLS"]);
        Assert.Equal(certificate, host["Kestrel__Certificates__Default__Path"]);
        Assert.Equal(key, host["Kestrel__Certificates__Default__KeyPath"]);

        // A licence server at a port from FreePort that nothing in this test opens makes the
        // request fail. The Host settings stay as the previous request left them, with port 8123
        // rather than 8124.
        var refused = await client.PutAsJsonAsync($"{Settings}/security-provider-discoverable", Discoverable(port: 8124,
            sslCertificate: new { path = certificate, keyPath = key }, licenseServer: new { serverIp = "127.0.0.1", serverPort = AgentFactory.FreePort() }));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal(host, await client.GetFromJsonAsync<Dictionary<string, string>>(HostSettings));
    }

    [Fact]
    public async Task DiscoverableProviderRefusesBadEndpointAndUnreachableLicenceServer()
    {
        var client = agent.CreateClient();
        var badEndpoint = await client.PutAsJsonAsync($"{Settings}/security-provider-discoverable",
            Discoverable(port: 8123, discoveryEndpoint: "not-a-url"));
        Assert.Equal(HttpStatusCode.BadRequest, badEndpoint.StatusCode);
        // This error lists its codes under errorDetails, while the manual provider's error uses
        // details.
        Assert.Equal("security-provider-discoverable-settings.discovery-endpoint-must-be-a-valid-uri",
            (await badEndpoint.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("errorDetails")[0].GetProperty("code").GetString());

        var closedLicenceServer = await client.PutAsJsonAsync($"{Settings}/security-provider-discoverable",
            Discoverable(port: 8123, licenseServer: new { serverIp = "127.0.0.1", serverPort = AgentFactory.FreePort() }));
        Assert.Equal(HttpStatusCode.BadRequest, closedLicenceServer.StatusCode);
        Assert.Equal("get-license-server-is-available.license-server-host-error",
            (await closedLicenceServer.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("errorDetails")[0].GetProperty("code").GetString());
    }

    [Fact]
    public async Task DiscoverableProviderWithAMissingCertificateKeepsTheHostPortAndThePasswordOutOfTheLog()
    {
        var client = agent.CreateClient();
        var port = await client.GetFromJsonAsync<int>($"{Settings}/app-port");
        var marker = Guid.NewGuid().ToString();
        var put = await client.PutAsJsonAsync($"{Settings}/security-provider-discoverable",
            Discoverable(port: port + 1, sslCertificate: new { path = $"/{marker}/cert.pfx", password = $"senha-{marker}" }));
        Assert.Equal(HttpStatusCode.BadRequest, put.StatusCode);
        // A refused request leaves the Host port where it was, not at port + 1.
        Assert.Equal(port, await client.GetFromJsonAsync<int>($"{Settings}/app-port"));

        var log = "";
        // Polls up to 20 times, 500 ms apart (about 10 seconds), until the logs mention the path,
        // because the log may be written after the response.
        for (var attempt = 0; attempt < 20 && !log.Contains($"/{marker}/cert.pfx"); attempt++)
        {
            await Task.Delay(500);
            // Opens each log file with FileShare.ReadWrite so it can be read while the agent still
            // has it open for writing.
            log = string.Concat(Directory.GetFiles(AgentInstance.GetPath("logs")).Select(file =>
                new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
        }
        Assert.Contains($"/{marker}/cert.pfx", log);
        // The password value must not appear in any log file, though the path does.
        Assert.DoesNotContain($"senha-{marker}", log);
    }

    [Fact]
    public async Task LicenceServerCheckConnectsToTheGivenPort()
    {
        var client = agent.CreateClient();
        var closed = await client.PostAsJsonAsync($"{Settings}/license-server/is-online", new { serverIp = "127.0.0.1", serverPort = AgentFactory.FreePort() });
        Assert.Equal(HttpStatusCode.BadRequest, closed.StatusCode);
        var error = await closed.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("get-license-server-is-available.license-server-host-error", error.GetProperty("code").GetString());
        // With nothing listening, the socket error text mentions refused and comes back as
        // detailedMessage.
        Assert.Contains("refused", error.GetProperty("detailedMessage").GetString(), StringComparison.OrdinalIgnoreCase);

        // Port 0 lets the system choose a free loopback port. That port is read back from
        // LocalEndpoint and stays open until the check has answered.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var open = await client.PostAsJsonAsync($"{Settings}/license-server/is-online",
            new { serverIp = "127.0.0.1", serverPort = ((IPEndPoint)listener.LocalEndpoint).Port });
        listener.Stop();
        Assert.Equal(HttpStatusCode.OK, open.StatusCode);
    }

    private static object Discoverable(int port, object sslCertificate = null, object licenseServer = null,
        string discoveryEndpoint = "http://127.0.0.1:5100/.well-known/openid-configuration", string publicValroVoUri = null) => new
    {
        issuer = "http://127.0.0.1:5100",
        adminUsername = "admin",
        displayName = "Provedor",
        discoveryEndpoint,
        port,
        sslCertificate,
        licenseServer,
        publicValroVoUri = publicValroVoUri ?? $"https://valrovo.local:{port}"
    };

    private static (string Certificate, string Key) WriteCertificate()
    {
        var dir = Directory.CreateTempSubdirectory("agent-cert-").FullName;
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Makes a self-signed certificate valid from a day before now to a day after, exported
        // with its RSA key as PEM files in a new temporary folder.
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        File.WriteAllText(Path.Combine(dir, "cert.pem"), certificate.ExportCertificatePem());
        File.WriteAllText(Path.Combine(dir, "key.pem"), rsa.ExportPkcs8PrivateKeyPem());
        return (Path.Combine(dir, "cert.pem"), Path.Combine(dir, "key.pem"));
    }
}
