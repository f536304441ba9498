/*
 * Adapts the Refit client to the domain update interface, returning the newest patch for an
 * application or null when none exists.
 */
using Refit;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using System;
using System.Net;
using System.Threading.Tasks;
using ValvaZo.Agent.Domain.Core;

namespace ValroVo.Agent.Provider.HttpServices.Services;

public class OnlineUpdateManagerApi : IUpdateManagerApi
{
    private readonly Interfaces.IUpdateManagerApi _api;

    public OnlineUpdateManagerApi(Interfaces.IUpdateManagerApi api)
    {
        _api = api;
    }

    public async Task<AppPatch?> GetPatchAsync(ApplicationName applicationName, string currentVersion)
    {
        // A null version is sent as 0.0.0+0, and the application enum goes as its integer value.
        var result = await _api.GetLatestReleaseAsync(
            AgentInstance.InstallationId,
            currentVersion ?? "0.0.0+0",
            AgentInstance.Platform,
            (int)applicationName
        );

        // A 404 means no patch and yields null, and a 200 yields the content, which may itself be
        // null. Any other status throws with Refit's error as the inner exception.
        return result.StatusCode switch
        {
            HttpStatusCode.NotFound => null,
            HttpStatusCode.OK => result.Content,
            _ => throw new InvalidOperationException("Erro ao buscar atualização", result.Error),
        };
    }
}
