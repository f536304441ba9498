/*
 * Maps settings to their names and string values, replacing with "***" every value whose name
 * matches any regex in the configuration section BlacklistSettings:SensitiveSettings. The patterns
 * load once, on first use.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;

namespace ValroVo.Agent.Domain.Core.Common.Services;

public class AppSettingsAnonymizer : IAppSettingsAnonymizer
{
	private readonly Lazy<List<string>> _inMemoryBlacklist;
	
	public AppSettingsAnonymizer(IConfiguration configuration)
	{
		_inMemoryBlacklist = new Lazy<List<string>>(() => LoadBlacklistSettings(configuration).ToList());
	}

	public IDictionary<string, string> Anonymize(IEnumerable<AppSettings> settings)
	{
		// Duplicate setting names make ToDictionary throw, and null values stay null.
		var returnedValue = settings.ToDictionary(key => key.Name, value => value.Value?.ToString());

		foreach (var setting in returnedValue.Where(setting => IsSensitive(setting.Key)))
		{
			returnedValue[setting.Key] = "***";
		}

		return returnedValue;
	}

	private bool IsSensitive(string settingName)
	{
		// A pattern that runs past 500 ms throws RegexMatchTimeoutException instead of returning.
		return _inMemoryBlacklist.Value.Exists(pattern => Regex.IsMatch(settingName, pattern, RegexOptions.None, TimeSpan.FromMilliseconds(500)));
	}

	private static IEnumerable<string> LoadBlacklistSettings(IConfiguration configuration)
	{
		var section = configuration.GetSection("BlacklistSettings:SensitiveSettings");

		var values = section.AsEnumerable(makePathsRelative: true)
							.Select(kvp => kvp.Value)!;

		foreach (var value in values)
		{
			yield return value!;
		}
	}
}
