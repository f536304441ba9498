/*
 * Asks for a patch given the installed version, and UpdateManager treats a null result as no
 * update.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.Common;

public interface IUpdateManagerApi
{
	Task<AppPatch?> GetPatchAsync(ApplicationName applicationName, string currentVersion = null);
}
