/*
 * Validates an SSL certificate resource only when a path is given. The file must exist, and the
 * certificate loader must be able to load it with the key path and password. A null or empty path
 * skips both checks and passes.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValvaZo.Agent.CrossCutting.Core;


namespace ValroVo.Agent.Application.Core.HostSettings.Validators;

public class SslCertificateResourceValidator : AbstractValidator<SslCertificateResource>
{
    public SslCertificateResourceValidator(ICertificateLoader certificateLoader, IStringLocalizer<Messages> localizer)
    {
        // Stop ends validation at the first failing rule, so a missing file is reported alone and
        // the loader is never asked to open it.
        ClassLevelCascadeMode = CascadeMode.Stop;
        
        When(x => !string.IsNullOrEmpty(x.Path), () =>
        {
            RuleFor(x => x.Path)
                .Must(File.Exists)
                .WithMessage(Messages.SslCertificateResourceValidator_PathDoesNotExists)
                .WithErrorCode("ssl-certificate-validator.path-does-not-exist");
            
            
            RuleFor(cert => cert)
                .Must(cert => certificateLoader.CanLoadCertificate(cert.Path, cert.KeyPath, cert.Password))
                .WithMessage(localizer.GetString(Messages.SslCertificateResourceValidator_CertificateCannotBeLoaded))
                .WithErrorCode("ssl-certificate-validator.certificate-cannot-be-loaded");
        });
    }
}
