// Stand-in for SQL Server: the self-signed certificate for localhost that the stand-in's TLS uses.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SqlServer;

static class Certificates
{
    public const string PfxName = "localhost.pfx";
    public const string PemName = "localhost.pem";

    /// <summary>Makes FOLDER/localhost.pfx (for the server, no password) and FOLDER/localhost.pem (the certificate,
    /// for clients) unless both are there; returns the certificate with its key.</summary>
    public static X509Certificate2 Ensure(string folder)
    {
        string pfx = Path.Combine(folder, PfxName);
        string pem = Path.Combine(folder, PemName);
        // The certificate is kept in these files and reused across runs, whereas SQL Server's
        // fallback self-signed certificate is made anew at each start and is not written out.
        if (!File.Exists(pfx) || !File.Exists(pem))
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            names.AddIpAddress(IPAddress.IPv6Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            var now = DateTimeOffset.UtcNow;
            using var made = request.CreateSelfSigned(now.AddDays(-1), now.AddYears(10));
            WriteReplacing(pfx, made.Export(X509ContentType.Pkcs12));
            WriteReplacing(pem, System.Text.Encoding.ASCII.GetBytes(made.ExportCertificatePem() + "\n"));
        }
        return X509CertificateLoader.LoadPkcs12FromFile(pfx, null, X509KeyStorageFlags.EphemeralKeySet);
    }

    static void WriteReplacing(string path, byte[] data)
    {
        string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllBytes(temporary, data);
        File.Move(temporary, path, overwrite: true);
    }
}
