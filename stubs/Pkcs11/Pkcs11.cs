// Stand-in for the PKCS#11 smart-card helper of the login window, a device: a plain software token.
// Its certificates are the PEM files of the folder named by the PKCS11_TOKEN_DIR setting (environment):
// each <name>.crt with its private key <name>.key beside it (PKCS#8; encrypted with the PIN, or plain
// when the certificate needs no PIN); the certificate's name is its subject's common name (the user).
// Without the setting, or with no such folder, reading the token fails the way a workstation without
// smart-card support does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Helpers
{
    /// <summary>A certificate on a token: its name (the user) and how PIN and biometry apply.</summary>
    public class Pkcs11Certificate
    {
        public string Name { get; init; }

        public TmPasswordState PinAttr { get; init; }

        public TmPasswordState BioAttr { get; init; }

        public override string ToString() => Name;
    }

    public static class Pkcs11
    {
        /// <summary>The certificates of the token that have their key; fails when no token folder is configured.</summary>
        public static IReadOnlyList<Pkcs11Certificate> GetAvailableCertificates()
        {
            var dir = Environment.GetEnvironmentVariable("PKCS11_TOKEN_DIR");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                throw new InvalidOperationException("PKCS#11 module is not available (bad config)");
            return Directory.GetFiles(dir, "*.crt")
                            .Where(path => File.Exists(Path.ChangeExtension(path, ".key")))
                            .Select(ReadCertificate)
                            .ToList();
        }

        private static Pkcs11Certificate ReadCertificate(string path)
        {
            using var certificate = X509CertificateLoader.LoadCertificateFromFile(path);
            var keyPath = Path.ChangeExtension(path, ".key");
            return new Pkcs11Certificate
            {
                Name = certificate.GetNameInfo(X509NameType.SimpleName, false),
                PinAttr = File.ReadAllText(keyPath).Contains("ENCRYPTED PRIVATE KEY") ? TmPasswordState.Required : TmPasswordState.Disabled,
                BioAttr = TmPasswordState.Disabled,
            };
        }
    }
}
