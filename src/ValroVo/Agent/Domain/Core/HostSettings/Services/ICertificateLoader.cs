/*
 * Checks whether a certificate loads from a path, key path and password, and detects its type.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public interface ICertificateLoader
{
	bool CanLoadCertificate(string path, string keyPath, string password);
	
	CertificateType? GetCertificateType(string path, string keyPath, string password);
}
