/*
 * Exposes host license server settings to callers under different field names than the domain
 * object.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Dtos;

public record LicenseServerSettingsResource
{
    public string ServerIp { get; init; }
    public int? ServerPort { get; init; }
    public string Cnpj { get; init; }
    public string ValrelinId { get; init; }

    /// <summary>
    /// Maps HostName to ServerIp and FederalId to Cnpj, copying Port and ValrelinId as is; a null
    /// input yields null rather than an empty resource.
    /// </summary>
    public static LicenseServerSettingsResource? Map(HostLicenseServerSettings? settings)
    {
        if (settings is null)
            return null;
        
        return new LicenseServerSettingsResource
        {
            ServerIp = settings.HostName,
            ServerPort = settings.Port,
            Cnpj = settings.FederalId,
            ValrelinId = settings.ValrelinId
        };
    }
}
