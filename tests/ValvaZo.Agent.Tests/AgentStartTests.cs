/*
 * Runs the built agent as a real process twice, in a fresh temporary copy of its output folder.
 * The first start must create and migrate a new SQLite database and log its start-up details. The
 * second start must find that database, keep the installation id and have no migrations to apply.
 * StartAsync launches the process and gathers standard output and error into one log until
 * start-up and the update search are both reported. It then reads the installation id over HTTP
 * and kills the process, so the two starts never overlap.
 */
using System.Diagnostics;
using Microsoft.Data.Sqlite;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J1: the agent started as a process from a folder with no db/, then started again.
/// </summary>
public class AgentStartTests
{
    [Fact]
    public async Task FreshStartMigratesLogsAndServes_SecondStartReusesDatabase()
    {
        var dir = Directory.CreateTempSubdirectory("agent-start-").FullName;
        // Copies everything under the test output folder except paths starting with db, logs or
        // deployments, so the copy starts with no database and no earlier deployments.
        foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(AppContext.BaseDirectory, file);
            if (relative.StartsWith("db") || relative.StartsWith("logs") || relative.StartsWith("deployments")) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, relative))!);
            File.Copy(file, Path.Combine(dir, relative));
        }

        var (firstId, firstLog) = await StartAsync(dir);
        Assert.Contains("Migrations pendentes", firstLog);
        Assert.Contains("Banco de dados atualizado", firstLog);
        Assert.Contains($"Id instalação: {firstId}", firstLog);
        Assert.Contains("Plataforma: ", firstLog);
        Assert.Contains("Versão: ", firstLog);
        Assert.Contains("Urls: http://127.0.0.1:", firstLog);
        Assert.Contains("Falha na busca de atualizações", firstLog);
        Assert.DoesNotContain("no such table", firstLog);

        // With Pooling=False, disposing the connection closes the database file rather than
        // keeping it in a pool while the agent starts on it again.
        using (var connection = new SqliteConnection($"Data Source={Path.Combine(dir, "db", "ValvaZo.Agent.sqlite")};Pooling=False"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
            var tables = new List<string>();
            using (var reader = command.ExecuteReader())
                while (reader.Read()) tables.Add(reader.GetString(0));
            Assert.Contains("AppDeployments", tables);
            Assert.Contains("AppSettings", tables);
            Assert.Contains("UpdateManagerHistory", tables);
        }

        var (secondId, secondLog) = await StartAsync(dir);
        // The same id on both starts shows the installation id was kept between runs, not made
        // anew.
        Assert.Equal(firstId, secondId);
        Assert.DoesNotContain("Migrations pendentes", secondLog);
        Assert.Contains("Banco de dados atualizado", secondLog);

        Directory.Delete(dir, recursive: true);
    }

    private static async Task<(string Id, string Log)> StartAsync(string dir)
    {
        var port = AgentFactory.FreePort();

        var startInfo = new ProcessStartInfo("dotnet", ["ValvaZo.Agent.dll", "--urls", $"http://127.0.0.1:{port}"])
        {
            WorkingDirectory = dir,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        startInfo.Environment["VALROVO_ENVIRONMENT"] = AgentFactory.ClosedFeed;
        using var process = Process.Start(startInfo)!;
        var log = new System.Text.StringBuilder();
        // Standard error arrives on another thread through this event, so both the handler and the
        // read loop lock the shared builder.
        process.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        process.BeginErrorReadLine();
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            string Log() { lock (log) return log.ToString(); }
            // Each pass reads one line of standard output. A null line means output ended, and the
            // exception then carries the log so far. The 60-second token cancels a read that waits
            // too long.
            while (!Log().Contains("Application started") || !Log().Contains("Falha na busca de atualizações"))
            {
                var line = await process.StandardOutput.ReadLineAsync(timeout.Token) ?? throw new Exception(Log());
                lock (log) log.AppendLine(line);
            }

            using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            var id = await client.GetFromJsonAsync<Guid>("api/instance/installation-id");
            return (id.ToString(), Log());
        }
        finally
        {
            // Killing the whole process tree and waiting for exit frees the port and the database
            // before the next start or the folder's deletion.
            process.Kill(entireProcessTree: true);
            await process.WaitForExitAsync();
        }
    }
}
