// Stand-in for the Nandel.Modules package, which no registry serves: only what the callers in this
// repository use. A module registers services, names the modules it needs with [DependsOn], and may
// have a start step that runs once the container is built.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Nandel.Modules;

public interface IModule<in T>
{
    void ConfigureServices(T services);
}

public interface IModule : IModule<IServiceCollection>;

public interface IHasStart
{
    Task StartAsync(IServiceProvider services, CancellationToken cancellationToken);
}

[AttributeUsage(AttributeTargets.Class)]
public class DependsOnAttribute(params Type[] modules) : Attribute
{
    public Type[] Modules { get; } = modules;
}

public static class ModuleExtensions
{
    /// <summary>
    /// Configures the root module after the modules it depends on (each once, dependencies first).
    /// A module is built with its constructor taking IConfiguration, if it has one.
    /// </summary>
    public static IServiceCollection AddRootModule<T>(this IServiceCollection services, IConfiguration configuration)
    {
        Configure(typeof(T), services, configuration, []);
        return services;
    }

    /// <summary>
    /// Runs the start step of every configured module that has one, in configuration order.
    /// </summary>
    public static async Task StartModulesAsync(this IServiceProvider services, CancellationToken cancellationToken = default)
    {
        foreach (var module in services.GetServices<IHasStart>())
        {
            await module.StartAsync(services, cancellationToken);
        }
    }

    private static void Configure(Type type, IServiceCollection services, IConfiguration configuration, HashSet<Type> configured)
    {
        if (!configured.Add(type))
        {
            return;
        }

        foreach (var dependency in type.GetCustomAttributes(typeof(DependsOnAttribute), true).Cast<DependsOnAttribute>().SelectMany(x => x.Modules))
        {
            Configure(dependency, services, configuration, configured);
        }

        var module = type.GetConstructor([typeof(IConfiguration)]) is null
            ? Activator.CreateInstance(type)
            : Activator.CreateInstance(type, configuration);
        ((IModule<IServiceCollection>)module!).ConfigureServices(services);
        if (module is IHasStart start)
        {
            services.AddSingleton(start);
        }
    }
}
