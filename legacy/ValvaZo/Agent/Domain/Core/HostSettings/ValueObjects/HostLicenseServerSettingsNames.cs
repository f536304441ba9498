/*
 * License server environment variable names; double underscores map to configuration separators,
 * as License:Defaults:ServerPort.
 */
namespace ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

public record HostLicenseServerSettingsNames
{
    public const string HOST_NAME = "License__Defaults__ServerIp";
    public const string PORT = "License__Defaults__ServerPort";
    public const string FEDERAL_ID = "License__Defaults__CNPJ";
}
