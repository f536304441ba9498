/*
 * Refit contract for the latest release: every call sends the fixed headers and passes
 * installation id, current version, platform and application as query parameters.
 */
namespace ValroVo.Agent.Provider.HttpServices.Interfaces;

using Refit;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using System;
using System.Threading.Tasks;

[Headers("Accept-Charset: UTF-8", "User-Agent: ValvaZo Agent")]
public interface IUpdateManagerApi
{
    [Get("/api/update-manager/releases/latest")]
    Task<IApiResponse<AppPatch>> GetLatestReleaseAsync([Query] Guid installationId, [Query] string currentVersion, [Query] int platform, [Query] int application);
}
