/*
 * Certificate formats: plain PEM, encrypted PEM and PFX, numbered from 1.
 */
namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public enum CertificateType
{
	Pem = 1,
	
	EncryptedPem = 2,
	
	Pfx = 3
}
