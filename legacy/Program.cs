/*
 * Hosts the agent as an ASP.NET Core web app that can run as a Windows service or under systemd.
 * It configures Serilog from settings, registers controllers, the agent module, SPA fallback and a
 * CORS policy, and then builds the request pipeline. Any exception during build or run is logged
 * as fatal, and the logger is always flushed on exit.
 */
using Hellang.Middleware.SpaFallback;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Hosting.WindowsServices;
using Nandel.Modules;
using Serilog;
using Serilog.Enrichers;
using Serilog.Events;
using Serilog.Sinks.File;
using System;
using System.IO;
using ValvaZo.Agent.Domain.Core;
using ValvaZo.Agent.Runtime.Agent;
using ValroVo.Agent.Runtime.Agent;
using ValroVo.Agent.Runtime.Agent.Startup;

static void UseLocalization(IApplicationBuilder app)
{
    // The first entry, "pt", becomes the default culture, and requests may select any of the
    // three.
    var cultures = new[] { "pt", "en", "es" };
    var localizationOptions = new RequestLocalizationOptions().SetDefaultCulture(cultures[0]).AddSupportedCultures(cultures);
    app.UseRequestLocalization(localizationOptions);
}

static void ConfigureLogging(HostBuilderContext hostBuilderContext, LoggerConfiguration logger)
{
    var outputTemplate = hostBuilderContext.Configuration["Serilog:OutputTemplate"];
    var outputTarget = hostBuilderContext.Configuration["Serilog:OutputTargets"]!;

    logger
        .ReadFrom.Configuration(hostBuilderContext.Configuration)
        .Enrich.WithMachineName()
        .Enrich.FromLogContext()
        .Enrich.WithProperty("ApplicationName", "valrovo-agent")
        .Enrich.WithProperty("ApplicationVersion", AgentInstance.Version)
        .Enrich.WithProperty("EnvironmentName", hostBuilderContext.HostingEnvironment.EnvironmentName);

    // This is a case-insensitive substring test, so a value such as "File,Console" enables both
    // sinks.
    if (outputTarget!.Contains("File", StringComparison.InvariantCultureIgnoreCase))
    {
        // The file rolls daily and also at 1,000,000 bytes. At most 31 files are kept, none older
        // than 30 days, and buffered events are flushed every second.
        logger.WriteTo.File(AgentInstance.GetPath("logs", "ValvaZo.Agent-.txt"),
            LogEventLevel.Verbose,
            outputTemplate,
            fileSizeLimitBytes: 1_000_000,
            rollOnFileSizeLimit: true,
            shared: false,
            flushToDiskInterval: TimeSpan.FromSeconds(1),
            rollingInterval: RollingInterval.Day,
            retainedFileCountLimit: 31,
            retainedFileTimeLimit: TimeSpan.FromDays(value: 30));
    }

    if (outputTarget!.Contains("Console", StringComparison.InvariantCultureIgnoreCase))
    {
        logger.WriteTo.Console(LogEventLevel.Verbose, outputTemplate);
    }
}

try
{
    // As a service, content and configuration resolve from the executable's folder instead of the
    // service's working directory.
    var options = new WebApplicationOptions
    {
        Args = args,
        ContentRootPath = WindowsServiceHelpers.IsWindowsService() ? AppContext.BaseDirectory : default
    };

    var builder = WebApplication.CreateBuilder(options);
    // Each host integration only takes effect when the process actually runs under that host.
    builder.Host.UseWindowsService().UseSystemd().UseSerilog(ConfigureLogging);

    builder.Services.AddControllers();
    builder.Services.AddAgentModule(builder.Configuration);

    builder.Services.AddSpaFallback();

    builder.Services.AddCors(options => options.AddPolicy("AllowAllOrigins", policyBuilder =>
    {
        policyBuilder.AllowAnyHeader();
        policyBuilder.AllowAnyMethod();
        // The front end is served by the agent itself, so no other origin is allowed.
        policyBuilder.WithOrigins();
    }));

    var application = builder.Build();

    if (application.Environment.IsDevelopment())
    {
        application.UseDeveloperExceptionPage();
    }

    application.UseSwaggerStartup(application.Configuration);
    UseLocalization(application);

    application.UseHttpsRedirection();
    application.UseCors("AllowAllOrigins");
    // The SPA fallback is registered ahead of static files and routing.
    application.UseSpaFallback();
    application.UseStaticFiles();
    application.UseRouting();
    application.MapControllers();
    application.Run();
}
catch (Exception e)
{
    Log.Fatal(e, "Erro fatal causou parada da aplicação");
}
finally
{
    // This flushes buffered events, including the fatal entry, before the process exits.
    Log.CloseAndFlush();
}
