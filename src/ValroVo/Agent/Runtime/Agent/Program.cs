/*
 * Boots the agent as a web application that can run as a console process, a systemd unit or a
 * Windows service. Main builds the host, registers services, wires the middleware pipeline and
 * runs until shutdown. Logging is configured through Serilog, which also records any fatal startup
 * or run exception.
 */
using Serilog;
using Serilog.Sinks.SystemConsole.Themes;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Hosting.WindowsServices;
using ValroVo.Agent.Runtime.Agent.Startup;
using ValroVo.Agent.CrossCutting.DependencyInjection;
using ValroVo.Agent.Runtime.Agent;
using AgentInstance = ValvaZo.Agent.Domain.Core.AgentInstance;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace ValroVo.Agent.Runtime.Agent;

public static class Program
{
    public static async Task Main(string[] args)
    {
        try
        {
            var options = new WebApplicationOptions()
            {
                Args = args,
                ContentRootPath = WindowsServiceHelpers.IsWindowsService() ? AppContext.BaseDirectory : default
            };

			var builder = WebApplication.CreateBuilder(options);

            ConfigureServices(builder);

			var app = builder.Build();

            ConfigurePipeline(app);

            await app.RunAsync();

        }
        catch (Exception ex)
        {
            // UseSerilog is called with preserveStaticLogger false, so the static Log writes
            // through the configured logger if it was built.
            Log.Fatal(ex, "Erro fatal causou parada da aplicação");
        }
        finally
        {
            // Flushes buffered sink output, such as the file sink's one-second flush window,
            // before the process exits.
            Log.CloseAndFlush();
        }
    }

    private static void ConfigureServices(WebApplicationBuilder builder)
    {
        // UseSystemd and UseWindowsService each take effect only under their own service manager.
        // With writeToProviders false, events are not forwarded to other logging providers.
        builder.Host.UseSystemd().UseWindowsService().UseSerilog(configureLogger: ConfigureLogging, preserveStaticLogger: false, writeToProviders: false);

        // Localization
        builder.Services.AddLocalization(x => x.ResourcesPath = string.Empty);

        // Request localization
        builder.Services.AddRequestLocalization(options =>
        {
            // The first entry, "pt", is the default culture, used when a request asks for none of
            // these three.
            string[] supportedCultures = ["pt", "en", "es"];
            options.SetDefaultCulture(supportedCultures[0]).AddSupportedCultures(supportedCultures).AddSupportedUICultures(supportedCultures);
        });

        builder.Services.AddControllers();

        builder.Services.AddAgentModule(configuration: builder.Configuration);


        builder.Services.AddCors(options =>
        {
            options.AddPolicy("AllowAllOrigins", policyBuilder =>
            {
                policyBuilder.AllowAnyHeader();
                policyBuilder.AllowAnyMethod();
                // The set-up front end is served by the agent itself, so no other origin is allowed.
                policyBuilder.WithOrigins();
            });
        });
    }


    private static void ConfigurePipeline(WebApplication app)
    {
        if (app.Environment.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }

        // The empty pipeline leaves handling to the registered IExceptionHandler,
        // UserFriendlyExceptionHandler.
        app.UseExceptionHandler(_ => { });
        app.UseSwaggerStartup(app.Configuration);

        // Habilitar o middleware para configuração de localização
        app.UseRequestLocalization();

        app.UseHttpsRedirection();

        app.UseCors("AllowAllOrigins");

        app.UseStaticFiles();

        app.UseRouting();

        app.MapControllers();

        // Any path that matches no controller or static file returns index.html, so the front
        // end's own routes load on refresh.
        app.MapFallbackToFile("index.html");
    }

    private static void ConfigureLogging(HostBuilderContext hostBuilderContext, LoggerConfiguration logger)
    {
        var outputTemplate = hostBuilderContext.Configuration["Serilog:OutputTemplate"];
        var outputTargets = hostBuilderContext.Configuration["Serilog:OutputTargets"];

        // Filtrar informações sensíveis
        logger.Filter.ByExcluding(log => log.Properties.ContainsKey("Password"));

        logger.ReadFrom.Configuration(hostBuilderContext.Configuration)
            .Enrich.WithProperty("ApplicationName", "valrovo-agent")
            .Enrich.WithProperty("ApplicationVersion", AgentInstance.Version)
            .Enrich.WithProperty("EnvironmentName", hostBuilderContext.HostingEnvironment.EnvironmentName);

        // Targets are matched as case-insensitive substrings, so "Console,File" enables both
        // sinks.
        if (outputTargets.Contains("File", StringComparison.InvariantCultureIgnoreCase))
        {

            // The file name gets the date inserted after the hyphen and rolls daily or at
            // 1,000,000 bytes. At most 31 files are kept, and files older than 30 days are
            // removed.
            logger.WriteTo.File(AgentInstance.GetPath("logs", "ValvaZo.Agent-.txt"),
                               rollingInterval: RollingInterval.Day,
                               outputTemplate: outputTemplate,
                               fileSizeLimitBytes: 1000000,
                               rollOnFileSizeLimit: true,
                               shared: false,
                               flushToDiskInterval: TimeSpan.FromSeconds(1),
                               retainedFileCountLimit: 31,
                               retainedFileTimeLimit: TimeSpan.FromDays(30));
        }
        if (outputTargets.Contains("Console", StringComparison.InvariantCultureIgnoreCase))
        {
            logger.WriteTo.Console(outputTemplate: outputTemplate);
        }
    }
}
