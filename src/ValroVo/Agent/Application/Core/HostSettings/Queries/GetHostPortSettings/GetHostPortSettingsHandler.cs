/*
 * Finds the host's listening port by loading the URLS and ASPNETCORE_URLS app settings in one
 * repository call. It then hands them to the GetHostPort extension, which yields either a port
 * number or an error message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Application.Core.HostSettings.Helpers;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.HostSettings.Extensions;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetHostPortSettings;

public class GetHostPortSettingsHandler(IAppSettingsRepository settingsRepository, ILogger<GetHostPortSettingsHandler> logger) : IRequestHandler<GetHostPortSettingsQuery, OneOf<int, ErrorMessage>>
{
    private readonly IAppSettingsRepository _settingsRepository = settingsRepository;
    private readonly ILogger<GetHostPortSettingsHandler> _logger = logger;
    /// <summary>
    /// Both setting names are fetched together. Which value counts when both are present is decided
    /// inside GetHostPort, not here.
    /// </summary>
    private static readonly IEnumerable<string> s_settingsNames = new[] { "URLS", "ASPNETCORE_URLS" };


    public async Task<OneOf<int, ErrorMessage>> Handle(GetHostPortSettingsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca da porta do Host: {NewLine}{@Request}", Environment.NewLine, request);
        var settings = await _settingsRepository.GetManyByNameAsync(s_settingsNames, cancellationToken: cancellationToken);
        return settings.GetHostPort();
    }
}
