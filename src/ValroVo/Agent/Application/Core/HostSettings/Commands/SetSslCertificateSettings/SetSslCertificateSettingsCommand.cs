/*
 * Sets or clears the host's Kestrel default certificate settings. A null Certificate only clears
 * the three Kestrel__Certificates__Default keys. Otherwise the resource is validated with
 * FluentValidation, and any failure throws a UserFriendlyException carrying a localized message
 * and one ErrorDetailed per error. A valid resource clears the same keys, asks ICertificateLoader
 * which CertificateType the files form, and writes only the keys that type uses. If the loader
 * recognises no type, the keys stay cleared.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Domain.Core.Common.Exceptions;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetSslCertificateSettings;

/// <summary>
/// A null Certificate is a request to remove the certificate settings, not an error.
/// </summary>
public record SetSslCertificateSettingsCommand(SslCertificateResource Certificate) : IRequest<Unit>;

public class SetSslCertificateSettingsHandler(
    IValidator<SslCertificateResource> validator,
    IStringLocalizer<Messages> localizer,
    IAppSettingsRepository repository,
    ICertificateLoader certificateLoader,
    ILogger<SetSslCertificateSettingsHandler> logger) : IRequestHandler<SetSslCertificateSettingsCommand, Unit>
{
    public async Task<Unit> Handle(SetSslCertificateSettingsCommand request, CancellationToken cancellationToken)
    {
        // Only Path and KeyPath are logged, which keeps Password out of the log output.
        logger.LogInformation(
            "Comando para configuração de certificado SSL recebido: {@Request}",
            new
            {
                Path = request.Certificate?.Path,
                KeyPath = request.Certificate?.KeyPath
            });

        if (request.Certificate is null)
        {
            await CleanCertificateSettingsAsync(cancellationToken);
            return Unit.Value;
        }

        var validationResult =
            await validator.ValidateAsync(request.Certificate, cancellationToken);

        if (!validationResult.IsValid)
        {
            // A validation failure throws instead of returning, so the stored keys are left as
            // they were.
            throw new UserFriendlyException(
                "set-ssl-certificate-settings.failed-to-save-certificate-setting",
                localizer
                    .GetString(Messages.SetSslCertificateSettingsCommand_FailedToSaveCertificateSetting))
            {
                ErrorDetails = validationResult.Errors
                    .Select(err => new ErrorDetailed(err.ErrorCode, err.ErrorMessage))
                    .ToArray()
            };
        }

        // Clearing before writing drops keys the new type does not use. For example, a KeyPath
        // left from a Pem certificate is removed when switching to Pfx, which writes only Path and
        // Password.
        await CleanCertificateSettingsAsync(cancellationToken);
        await SetSslCertificateSettingsAsync(request.Certificate, cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// These three keys are all that GetKeyValuePairsByCertificateType can write, so removing them
    /// resets the certificate setup completely.
    /// </summary>
    private async Task CleanCertificateSettingsAsync(CancellationToken cancellationToken)
    {
        string[] keysToRemove =
        [
            "Kestrel__Certificates__Default__Path",
            "Kestrel__Certificates__Default__KeyPath",
            "Kestrel__Certificates__Default__Password"
        ];

        await repository.RemoveAsync(keysToRemove, ApplicationName.Host, cancellationToken);
    }

    private async Task SetSslCertificateSettingsAsync(
        SslCertificateResource certificate,
        CancellationToken cancellationToken)
    {
        // The loader decides the type from the path, key path and password. A null result returns
        // early, leaving the settings as cleared before this call.
        var certificateType =
            certificateLoader.GetCertificateType(certificate.Path, certificate.KeyPath, certificate.Password);

        if (!certificateType.HasValue)
            return;

        var keyValuePairs = GetKeyValuePairsByCertificateType(certificate, certificateType.Value);

        // Each pair is written with its own SetAsync call for the Host application.
        foreach (var (key, value) in keyValuePairs)
        {
            await repository.SetAsync(key, value, ApplicationName.Host, cancellationToken);
        }
    }

    /// <summary>
    /// Path is always written; KeyPath and Password are added only for types that use them, e.g.
    /// Pfx yields Path and Password.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, object>> GetKeyValuePairsByCertificateType(
        SslCertificateResource certificate,
        CertificateType certificateType)
    {
        var keyValuePairs = new List<KeyValuePair<string, object>>
        {
            new("Kestrel__Certificates__Default__Path", certificate.Path!)
        };

        // Pem adds KeyPath, EncryptedPem adds KeyPath and Password, and Pfx adds Password.
        switch (certificateType)
        {
            case CertificateType.Pem:
            {
                keyValuePairs.Add(
                    new KeyValuePair<string, object>("Kestrel__Certificates__Default__KeyPath", certificate.KeyPath!));
                break;
            }
            case CertificateType.EncryptedPem:
            {
                keyValuePairs.Add(
                    new KeyValuePair<string, object>("Kestrel__Certificates__Default__KeyPath", certificate.KeyPath!));
                keyValuePairs.Add(
                    new KeyValuePair<string, object>("Kestrel__Certificates__Default__Password",
                        certificate.Password!));
                break;
            }
            case CertificateType.Pfx:
            {
                keyValuePairs.Add(
                    new KeyValuePair<string, object>("Kestrel__Certificates__Default__Password",
                        certificate.Password!));
                break;
            }
            default:
                // A CertificateType outside these three cases throws while the list is being
                // built, before any SetAsync runs, so the keys cleared earlier stay cleared.
                throw new ArgumentOutOfRangeException(nameof(certificateType), certificateType, null);
        }

        return keyValuePairs;
    }
}
