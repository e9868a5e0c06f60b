// Stand-in for the PKCS#11 smart-card helper of the login window, a device: a plain software token.
// Its certificates are the PEM files of the folder named by the PKCS11_TOKEN_DIR setting (environment):
// each <name>.crt with its private key <name>.key beside it (PKCS#8; encrypted with the PIN, or plain
// when the certificate needs no PIN); the certificate's name is its subject's common name (the user),
// and the token signs with that key. Without the setting, or with no such folder, reading the token
// fails the way a workstation without smart-card support does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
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

        internal string CertificatePath { get; init; }

        internal string KeyPath { get; init; }

        /// <summary>Signs the data (SHA-256) with the certificate's private key, unlocked by the PIN when it needs one.</summary>
        public byte[] Sign(byte[] data, string pin)
        {
            using var certificate = PinAttr == TmPasswordState.Disabled
                ? X509Certificate2.CreateFromPemFile(CertificatePath, KeyPath)
                : X509Certificate2.CreateFromEncryptedPemFile(CertificatePath, pin, KeyPath);
            using var rsa = certificate.GetRSAPrivateKey();
            if (rsa != null)
                return rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var ecdsa = certificate.GetECDsaPrivateKey() ?? throw new CryptographicException("Ключ сертификата не поддерживается");
            return ecdsa.SignData(data, HashAlgorithmName.SHA256);
        }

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
                CertificatePath = path,
                KeyPath = keyPath,
            };
        }
    }
}
