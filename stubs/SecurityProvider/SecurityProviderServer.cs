// Stand-in for the security provider, a sign-in service that is not rebuilt here: a plain server
// with what the agent's own code calls. A discovery document; a token endpoint for the password
// grant (credentials in the JSON body, as the agent sends them; none in the URL) answering a JWT whose issuer is its own
// and whose subject is the user; the JWKS of its signing key; the users route that the API-base
// check calls; and, for a valid token, the licence-info route (licence-server settings pointing at
// 127.0.0.1) and the integrations route (the ERP integration set-up address).
// Settings: Users:<name>=<password> (default admin/admin), LicenseServerPort, ConnectorUri,
// IntegrationSetupUri.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace ValvaZo.Stubs.SecurityProvider;

public static class SecurityProviderServer
{
    public static Task Main(string[] args) => Create(args).RunAsync();

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var settings = app.Configuration;
        var users = settings.GetSection("Users").Get<Dictionary<string, string>>() ?? new() { ["admin"] = "admin" };
        var key = new RsaSecurityKey(RSA.Create(2048)) { KeyId = "stand-in" };
        var tokens = new JwtSecurityTokenHandler();

        string Base(HttpRequest request) => $"{request.Scheme}://{request.Host}";

        bool Authorized(HttpRequest request)
        {
            try
            {
                tokens.ValidateToken(request.Headers.Authorization.ToString().Replace("Bearer ", ""), new TokenValidationParameters
                {
                    ValidIssuer = Base(request), ValidateAudience = false, IssuerSigningKey = key
                }, out _);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => new Dictionary<string, string>
        {
            ["issuer"] = Base(request),
            ["token_endpoint"] = $"{Base(request)}/token",
            ["jwks_uri"] = $"{Base(request)}/jwks",
            ["license_info_endpoint"] = $"{Base(request)}/license-info",
            ["integrations_endpoint"] = $"{Base(request)}/integrations",
            ["business_objects_connector_uri"] = settings["ConnectorUri"] ?? $"{Base(request)}/connectors"
        });

        app.MapPost("/token", (HttpRequest request, TokenRequest body) =>
        {
            var (grant_type, username, password) = body;
            if (request.QueryString.HasValue || grant_type != "password" || !users.TryGetValue(username ?? "", out var expected) || expected != password)
            {
                return Results.BadRequest(new { error = "invalid_grant" });
            }

            var token = tokens.CreateEncodedJwt(Base(request), null, new ClaimsIdentity([new Claim("sub", username)]),
                DateTime.UtcNow, DateTime.UtcNow.AddHours(1), DateTime.UtcNow, new SigningCredentials(key, SecurityAlgorithms.RsaSha256));
            return Results.Ok(new { access_token = token, token_type = "Bearer", expires_in = 3600, scope = "openid" });
        });

        var publicKey = JsonWebKeyConverter.ConvertFromRSASecurityKey(new RsaSecurityKey(key.Rsa.ExportParameters(false)) { KeyId = key.KeyId });
        app.MapGet("/jwks", () => new { keys = new[] { publicKey } });

        app.MapGet("/api/framework/v1/users", () => users.Keys);

        app.MapGet("/license-info", (HttpRequest request) => Authorized(request)
            ? Results.Ok(new { hostName = "127.0.0.1", port = int.Parse(settings["LicenseServerPort"] ?? "5093") })
            : Results.Unauthorized());

        app.MapGet("/integrations", (HttpRequest request) => !Authorized(request)
            ? Results.Unauthorized()
            : settings["IntegrationSetupUri"] is { } uri ? Results.Ok(new { uri }) : Results.NotFound());

        return app;
    }

    public record TokenRequest(string grant_type, string username, string password);
}
