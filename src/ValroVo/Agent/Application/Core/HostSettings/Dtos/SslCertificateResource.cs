/*
 * Input describing the certificate files Kestrel should use, with an attribute description for
 * each field.
 */
using System.ComponentModel;

namespace ValroVo.Agent.Application.Core.HostSettings.Dtos;

public record SslCertificateResource
{
    /// <summary>
    /// The required modifier forces callers to set Path, yet string? still allows it to be null.
    /// </summary>
    [Description("The SSL certificate path (Required!), can be .pfx or public certificate!")]
    public required string? Path { get; init; }

    [Description("The SSL certificate key path (Required if public certificate!)")]
    public string? KeyPath { get; init; }

    [Description("The SSL certificate password (Optional).")]
    public string? Password { get; init; }
}
