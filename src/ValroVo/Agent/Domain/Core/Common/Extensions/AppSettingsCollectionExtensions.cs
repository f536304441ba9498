/*
 * Returns the value of the first setting with a matching name only if it already is a T, with no
 * conversion, and otherwise returns default.
 */
namespace ValroVo.Agent.Domain.Core.Common.Extensions;

public static class AppSettingsCollectionExtensions
{
	public static T? GetByName<T>(this IEnumerable<AppSettings> settings, string name)
	{
		var value = settings.FirstOrDefault(x => x.Name == name)?.Value;

		if (value is T returnedValue)
		{
			return returnedValue;
		}
		
		return default;
	}
}
