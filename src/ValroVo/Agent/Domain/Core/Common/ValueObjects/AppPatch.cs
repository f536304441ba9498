/*
 * Patch description bound from the JSON keys version, downloadUrl and entrypoint, which
 * UpdateManager uses to build and deploy an AppDeployment.
 */
using System.Text.Json.Serialization;

namespace ValroVo.Agent.Domain.Core.Common.ValueObjects;

public record AppPatch
{
	[JsonPropertyName("version")] public string Version { get; set; } = null!;
	
	[JsonPropertyName("downloadUrl")] public Uri DownloadUrl { get; set; } = null!;
	
	[JsonPropertyName("entrypoint")] public string Entrypoint { get; set; } = null!;
}
