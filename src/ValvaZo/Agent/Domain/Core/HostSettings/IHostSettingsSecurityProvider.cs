/*
 * Security provider settings, made of a read-only provider name plus an editable issuer, admin
 * username and display name.
 */
namespace ValvaZo.Agent.Domain.Core.HostSettings;

public interface IHostSettingsSecurityProvider
{
	string Provider { get; }
	
	string Issuer { get; set; }
	
	string AdminUsername { get; set; }
	
	string DisplayName { get; set; }
}
