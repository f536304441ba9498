/*
 * Starts the WPF installer. The constructor sets up the static Serilog logger first, builds
 * configuration from environment variables and routes Microsoft logging into Serilog. It then
 * registers the InstallerModule tree and starts its modules. OnStartup resolves the singleton
 * MainWindow from that provider and shows it.
 */
using System;
using System.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nandel.Modules;
using Serilog;

namespace ValvaZo.Agent.Runtime.Agent.Installer.UserInterface
{
    public partial class App : System.Windows.Application
    {
        private readonly IServiceProvider _services;

        public App()
        {
            ConfigureLogger();
            var configuration = new ConfigurationBuilder()
                .AddEnvironmentVariables()
                .Build();
            var builder = new ServiceCollection();
            builder.AddLogging(options => options.AddSerilog());
            _services = builder.AddRootModule<InstallerModule>(configuration).BuildServiceProvider();

            _services.StartModulesAsync();
        }

        /// <summary>
        /// Logs Information and above, but only errors from Microsoft and System sources, to the
        /// console and to a daily file in the agent's logs folder. A file also rolls at 1,000,000
        /// bytes, at most 31 files are kept, and writes flush every second.
        /// </summary>
        private static void ConfigureLogger()
        {
            const string outputTemplate = "[{Timestamp:HH:mm:ss.fff} {Level:u3}] {Message:lj}{NewLine}{Exception}";

            Log.Logger = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .MinimumLevel.Information()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Error)
                .MinimumLevel.Override("System", Serilog.Events.LogEventLevel.Error)
                .WriteTo.Console(outputTemplate: outputTemplate)
                .WriteTo.File(ValvaZo.Agent.Domain.Core.AgentInstance.GetPath("logs", "ValvaZo.AgentInstaller-.txt"),
                    outputTemplate: outputTemplate,
                    fileSizeLimitBytes: 1000000L,
                    flushToDiskInterval: TimeSpan.FromSeconds(1),
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 31)
                .CreateLogger();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _services.GetRequiredService<MainWindow>().Show();
            base.OnStartup(e);
        }
    }
}
