// Stand-in for the Host program that the agent installs and runs (a whole host program, not rebuilt
// here). It does only what the agent's own code needs of a running Host: it listens on its URLS
// setting (Kestrel also takes the Kestrel__Certificates__Default__* settings the agent stores), answers
// the health path and the connector registration, shows the environment it was started with, and
// writes its log to logs/ in its work directory, where the agent's logs routes read it.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
if (string.IsNullOrEmpty(builder.Configuration["URLS"]))
{
    builder.WebHost.UseUrls("http://*:7017");
}

var app = builder.Build();
var version = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "version.txt")).Trim();
var connectors = new List<string>();
Directory.CreateDirectory("logs");

void Log(string message) => File.AppendAllText(Path.Combine("logs", $"host-{DateTime.Now:yyyyMMdd}.txt"),
    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");

app.Lifetime.ApplicationStarted.Register(() => Log($"Host {version} em execução, ouvindo em {string.Join(", ", app.Urls)}"));

app.MapGet("/_/health/readiness", () => version);
app.MapGet("/_/environment", () => Environment.GetEnvironmentVariables());
app.MapGet("/api/connectors", () => connectors);
app.MapPost("/api/connectors", (ConnectorRegistration registration) =>
{
    lock (connectors) connectors.Add(registration.Url);
    Log($"Conectores registrados: {registration.Url}");
    return Results.NoContent();
});

app.Run();

record ConnectorRegistration(string Url);
