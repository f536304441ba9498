/*
 * Decides whether a certificate file, an optional key file and a password can be loaded, and in
 * which format. Both public methods use one helper that tries unencrypted PEM, then encrypted PEM,
 * then PFX, and stops at the first loader that succeeds. Each loader catches its own exception and
 * logs it only at Trace level. When a format is found, GetCertificateType also builds the
 * certificate chain, but only to log it, and this never changes the result.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public class CertificateLoader : ICertificateLoader
{
    private readonly ILogger<CertificateLoader> _logger;

    public CertificateLoader(ILogger<CertificateLoader> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc/>
    public bool CanLoadCertificate(string path, string keyPath, string password)
    {
        // Unlike GetCertificateType, this passes the path to the loaders with no empty check and
        // skips the chain logging.
        return TryLoadAnyCertificate(path, keyPath, password, out _, out _);
    }

    /// <inheritdoc/>
    public ValueObjects.CertificateType? GetCertificateType(string path, string keyPath, string password)
    {
        if (string.IsNullOrEmpty(path))
            return default;

        // An empty path returns null above, and so does a non-empty path that fails every format.
        if (!TryLoadAnyCertificate(path, keyPath, password, out X509Certificate2? cert, out ValueObjects.CertificateType certificateType))
            return default;

        // A true result guarantees a non-null certificate, since each successful branch assigns it
        // from a completed load.
        LogCertificateValidation(cert!);
        return certificateType;
    }

    /// <summary>
    /// The order decides the reported type: a file pair that the plain PEM loader accepts is
    /// reported as Pem even when a password is also supplied.
    /// </summary>
    private bool TryLoadAnyCertificate(string path, string keyPath, string password, out X509Certificate2? certificate, out ValueObjects.CertificateType certificateType)
    {
        // Lógica para tentar carregar o certificado em diferentes formatos
        if (TryLoadUnencryptedPemCertificate(path, keyPath, out certificate))
        {
            certificateType = ValueObjects.CertificateType.Pem;
            return true;
        }

        if (TryLoadEncryptedPemCertificate(path, password, keyPath, out certificate))
        {
            certificateType = ValueObjects.CertificateType.EncryptedPem;
            return true;
        }

        if (TryLoadPfxCertificate(path, password, out certificate))
        {
            certificateType = ValueObjects.CertificateType.Pfx;
            return true;
        }

        // A PFX without a private key leaves its loaded certificate in the out parameter, so it is
        // cleared here before reporting failure.
        certificate = null;
        certificateType = default;
        return false;
    }

    private bool TryLoadUnencryptedPemCertificate(string certFilePath, string keyPemFilePath, out X509Certificate2? certificate)
    {
        try
        {
            certificate = X509Certificate2.CreateFromPemFile(certFilePath, keyPemFilePath);
            return true;
        }
        catch (Exception ex)
        {
            certificate = null;
            _logger.LogTrace(ex, "Falha no carregamento de certificado PEM");
            return false;
        }
    }

    private bool TryLoadEncryptedPemCertificate(string certFilePath, string password, string keyPemFilePath, out X509Certificate2? certificate)
    {
        try
        {
            // A null password is passed as an empty span instead of failing the conversion.
            ReadOnlySpan<char> passwordSpan = (password ?? string.Empty).ToCharArray();
            certificate = X509Certificate2.CreateFromEncryptedPemFile(certFilePath, passwordSpan, keyPemFilePath);
            return true;
        }
        catch (Exception ex)
        {
            certificate = null;
            _logger.LogTrace(ex, "Falha no carregamento de certificado PEM encriptado");
            return false;
        }
    }

    private bool TryLoadPfxCertificate(string certFilePath, string password, out X509Certificate2? certificate)
    {
        try
        {
            certificate = new X509Certificate2(certFilePath, password);
            // A PFX that loads but holds no private key counts as a failure, so the helper falls
            // through to its overall false result.
            return certificate.HasPrivateKey;
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Falha no carregamento de certificado PFX");
            certificate = null;
            return false;
        }
    }

    private void LogCertificateValidation(X509Certificate2 certificate)
    {
        using X509Chain chain = X509Chain.Create();
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        // The boolean returned by Build is ignored, so a chain that fails to validate still lets
        // GetCertificateType return the type.
        chain.Build(certificate);
        if (chain.ChainStatus.Length != 0)
            _logger.LogDebug("Resultados da Validação da Cadeia de Certificação: {@ChainStatus}", chain.ChainStatus);

        // The chain elements are logged even when ChainStatus is empty, each reduced to issuer,
        // subject, expiry text and thumbprint.
        _logger.LogDebug("Certificados na Cadeia de Certificação: {@ChainElements}", chain.ChainElements.Select(element => new
        {
            element.Certificate.Issuer,
            element.Certificate.Subject,
            Expiry = element.Certificate.GetExpirationDateString(),
            element.Certificate.Thumbprint
        }));
    }

}
