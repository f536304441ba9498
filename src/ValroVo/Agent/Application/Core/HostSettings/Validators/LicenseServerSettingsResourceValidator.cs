/*
 * Validates license server settings in order: host name format, port range, then an asynchronous
 * reachability query sent through MediatR when a host is given. Stop cascade ends validation at
 * the first failing rule, so the query never runs after a bad host or port. A
 * UserFriendlyException from the query becomes a failure carrying its code and message.
 * CustomAsync requires running the validator asynchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Microsoft.Extensions.Localization;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerIsAvailable;
using ValvaZo.Agent.CrossCutting.Core;
using ValroVo.Agent.Domain.Core.Common.Exceptions;

namespace ValroVo.Agent.Application.Core.HostSettings.Validators;

public class LicenseServerSettingsResourceValidator: AbstractValidator<LicenseServerSettingsResource>
{
    private readonly ISender _sender;

    /// <summary>
    /// Only stores the sender; the public constructor chains here first, so _sender is set before
    /// any rule is defined.
    /// </summary>
    private LicenseServerSettingsResourceValidator(ISender sender)
    {
        _sender = sender;
    }

    public LicenseServerSettingsResourceValidator(
        IStringLocalizer<Messages> localizer,
        ISender sender
    ):this(sender)
    {
        ClassLevelCascadeMode = CascadeMode.Stop;
        
        RuleFor(x => x.ServerIp)
            .Must(serverIp => string.IsNullOrEmpty(serverIp) || Uri.CheckHostName(serverIp) != UriHostNameType.Unknown)
            .WithErrorCode("license-server-settings-validator.hostname-should-be-valid")
            .WithMessage(localizer[Messages.LicenseServerSettingsResourceValidator_HostNameShouldBeValid]);
        
        // Accepts 0 through 65535 inclusive; e.g. -1 and 65536 fail.
        RuleFor(x => x.ServerPort)
            .Must(port => port is not (< 0 or > 65535))
            .WithErrorCode("license-server-settings-validator.port-should-be-in-min-max")
            .WithMessage(localizer[Messages.LicenseServerSettingsResourceValidator_PortShouldBeInMinMax, 0, 65535]);
        
        When(x => !string.IsNullOrEmpty(x.ServerIp),()=>{
            RuleFor(instance => instance)
                .CustomAsync(ConnectToLicenseServerAsync);
        });

    }
    
    private async Task ConnectToLicenseServerAsync(
        LicenseServerSettingsResource licenseServerSettings,
        ValidationContext<LicenseServerSettingsResource> context,
        CancellationToken cancellationToken)
    {
        // Only UserFriendlyException is converted; any other exception, cancellation included,
        // propagates out of validation.
        try
        {
            var query = new GetLicenseServerIsAvailableQuery(licenseServerSettings);
            await _sender.Send(query, cancellationToken);
        }
        catch (UserFriendlyException userFriendlyException )
        {
            context.AddFailure(new ValidationFailure
            {
                ErrorCode = userFriendlyException.Code,
                ErrorMessage = userFriendlyException.Message
            });
        }
    }

}
