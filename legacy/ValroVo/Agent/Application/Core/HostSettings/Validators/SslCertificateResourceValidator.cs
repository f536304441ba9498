/*
 * Validates an SSL certificate resource only when a path is given: the file must exist, and the
 * certificate loader must be able to load it with the key path and password.
 */
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using Microsoft.Extensions.Localization;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Validators;

[ExcludeFromCodeCoverage]
public class SslCertificateResourceValidator : AbstractValidator<SslCertificateResource>
{
    public SslCertificateResourceValidator(ICertificateLoader certificateLoader, IStringLocalizer<Messages> localizer)
    {
        // Stops at the first failing rule, so a missing file is reported without trying to load
        // the certificate.
        ClassLevelCascadeMode = CascadeMode.Stop;
        
        When(x => !string.IsNullOrEmpty(x.Path), () =>
        {
            RuleFor(x => x.Path)
                .Must(p => File.Exists(p))
                    .WithErrorCode("ssl-certificate-validator.path-does-not-exist").WithMessage(Messages.SslCertificateResourceValidator_PathDoesNotExists);
            
            // Validates the whole resource because loading needs the path, key path and password
            // together.
            RuleFor(cert => cert)
                .Must(cert => certificateLoader.CanLoadCertificate(cert.Path, cert.KeyPath, cert.Password))
                    .WithErrorCode("ssl-certificate-validator.certificate-cannot-be-loaded")
                    .WithMessage(localizer.GetString(Messages.SslCertificateResourceValidator_CertificateCannotBeLoaded));
        });
    }
}
