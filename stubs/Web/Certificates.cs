// Stand-in for the certificates of the SMS gateway, the vendor's web service and the SMTP server: self-signed, made once in the folder.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Web;

static class Certificates
{
    /// <summary>The certificate kept as NAME.pfx (with its key) and NAME.pem (for the client's trust
    /// bundle) in the folder; made on first use for the given host name, and an IP address if given.</summary>
    public static X509Certificate2 Load(string folder, string name, string hostName, IPAddress address = null)
    {
        string pfx = Path.Combine(folder, name + ".pfx");
        string pem = Path.Combine(folder, name + ".pem");
        if (!File.Exists(pfx) || !File.Exists(pem))
        {
            using RSA key = RSA.Create(2048);
            // A subject of its own: a trust bundle may hold other self-signed certificates for the same
            // name (the SQL Server stand-in's for localhost), and the chain is found by subject.
            string subject = $"CN={hostName}, OU={Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8))}, O=Web stand-in";
            var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(hostName);
            if (address != null)
                names.AddIpAddress(address);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
            File.WriteAllBytes(pfx, made.Export(X509ContentType.Pfx));
            File.WriteAllText(pem, made.ExportCertificatePem() + "\n");
        }
        return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
    }
}
