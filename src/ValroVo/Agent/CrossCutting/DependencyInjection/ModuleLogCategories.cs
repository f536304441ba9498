namespace ValroVo.Agent.CrossCutting.DependencyInjection
{
    /// <summary>
    /// Categoria de log do módulo de EntityFramework.
    /// </summary>
    public interface IEntityFrameworkModule;

    /// <summary>
    /// Categoria de log do módulo de Http Services.
    /// </summary>
    public interface IHttpServicesModule;
}
