using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.Common.Extensions;

public static class ApplicationNameExtensions
{
	/// <summary>
	/// Matching ignores case; unknown or empty names yield null rather than throwing.
	/// </summary>
	public static ApplicationName? ToApplicationName(this string application)
	{
		if (string.IsNullOrEmpty(application))
		{
			return null;
		}
		
		return application.ToLowerInvariant() switch
		{
			// This is for backwards compatibility
			// Original application was created as "ValvaZo" 
			// Application must be called "ValroVo" from the start
			"valvazo" => ApplicationName.ValroVo,
			
			"valrovo-core" => ApplicationName.ValroVo,
			
			"agent" => ApplicationName.ValroVoAgent,
			
			_ => null
		};
	}
}
