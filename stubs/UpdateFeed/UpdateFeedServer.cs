// Stand-in for the update feed server that the agent reaches at its VALROVO_ENVIRONMENT base URL.
// It serves the releases kept in one folder (setting "Releases"): <application>/<version>.zip, and
// <application>/entrypoint naming the file the agent starts. It answers the newest release above the
// caller's currentVersion, 404 when there is none, and serves the zip at the downloadUrl it gives.
namespace ValvaZo.Stubs.UpdateFeed;

public static class UpdateFeedServer
{
    public static Task Main(string[] args) => Create(args).RunAsync();

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var releases = Path.GetFullPath(app.Configuration["Releases"] ?? "releases");

        app.MapGet("/api/update-manager/releases/latest",
            (HttpRequest request, Guid installationId, string currentVersion, int platform, int application) =>
            {
                var folder = Path.Combine(releases, application.ToString());
                var newest = Directory.Exists(folder)
                    ? Directory.GetFiles(folder, "*.zip").Select(Path.GetFileNameWithoutExtension)
                        .Where(version => Parse(version) > Parse(currentVersion)).MaxBy(Parse)
                    : null;
                if (newest is null)
                {
                    return Results.NotFound();
                }

                return Results.Ok(new
                {
                    version = newest,
                    downloadUrl = $"{request.Scheme}://{request.Host}/releases/{application}/{newest}.zip",
                    entrypoint = File.ReadAllText(Path.Combine(folder, "entrypoint")).Trim()
                });
            });

        app.MapGet("/releases/{application:int}/{file}", (int application, string file) =>
        {
            var path = Path.Combine(releases, application.ToString(), Path.GetFileName(file));
            return File.Exists(path) ? Results.File(path, "application/zip") : Results.NotFound();
        });

        return app;
    }

    /// <summary>
    /// Versions such as 1.2.0 or 0.0.0+0: build metadata and pre-release tags are left out.
    /// </summary>
    private static Version Parse(string version) => Version.Parse(version.Split('+', '-')[0]);
}
