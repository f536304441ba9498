/*
 * Holds four constant configuration key strings for license defaults; the record carries no
 * instance state.
 */
namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostLicenseServerSettingsNames
{
    public const string ServerIp = "License__Defaults__ServerIp";
    public const string Port = "License__Defaults__ServerPort";
    public const string Cnpj = "License__Defaults__CNPJ";
    public const string ValrelinId = "License__Defaults__ValrelinId";
}
