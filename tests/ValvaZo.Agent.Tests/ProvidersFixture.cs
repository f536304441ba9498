using Microsoft.AspNetCore.Builder;
using ValvaZo.Stubs.ErpIntegration;
using ValvaZo.Stubs.SecurityProvider;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// The security-provider stand-in (user admin/admin, licence server on a closed port of this
/// machine) and the ERP integration set-up replacement, on free ports of 127.0.0.1.
/// </summary>
public class ProvidersFixture : IAsyncLifetime
{
    private WebApplication _securityProvider;
    private WebApplication _erpIntegration;

    public string SecurityProvider { get; private set; }
    public string IntegrationSetup { get; private set; }
    public int LicenseServerPort { get; } = AgentFactory.FreePort();

    public async Task InitializeAsync()
    {
        _erpIntegration = ErpIntegrationServer.Create(["--urls", "http://127.0.0.1:0"]);
        await _erpIntegration.StartAsync();
        IntegrationSetup = $"{_erpIntegration.Urls.Single()}/api/integration/setup";

        _securityProvider = SecurityProviderServer.Create(["--urls", "http://127.0.0.1:0",
            "--IntegrationSetupUri", IntegrationSetup, "--LicenseServerPort", LicenseServerPort.ToString()]);
        await _securityProvider.StartAsync();
        SecurityProvider = _securityProvider.Urls.Single();
    }

    public async Task DisposeAsync()
    {
        await _securityProvider.StopAsync();
        await _erpIntegration.StopAsync();
    }
}
