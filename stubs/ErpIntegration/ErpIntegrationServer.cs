// Stand-in for the ERP integration set-up server: a small working replacement that records the
// Host's public and health URIs it is given (POST /api/integration/setup) and lists what it has
// recorded (GET on the same path).
namespace ValvaZo.Stubs.ErpIntegration;

public static class ErpIntegrationServer
{
    public record Endpoints(string PublicUri, string HealthCheckUri);

    public static Task Main(string[] args) => Create(args).RunAsync();

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var recorded = new List<Endpoints>();

        app.MapGet("/api/integration/setup", () => recorded);
        app.MapPost("/api/integration/setup", (Endpoints endpoints) =>
        {
            if (string.IsNullOrEmpty(endpoints.PublicUri))
            {
                return Results.BadRequest();
            }

            lock (recorded) recorded.Add(endpoints);
            return Results.NoContent();
        });

        return app;
    }
}
