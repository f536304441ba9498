/*
 * Contract for turning settings into a name-to-value map with sensitive values masked.
 */
namespace ValroVo.Agent.Domain.Core.Common.Services;

public interface IAppSettingsAnonymizer
{
	IDictionary<string, string> Anonymize(IEnumerable<AppSettings> settings);
}
