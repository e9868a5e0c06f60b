// Stand-in for the PKCS#11 smart-card helper of the login window: the certificates on the
// connected tokens with their PIN and biometry attributes. No PKCS#11 module is configured on
// this machine, so reading the tokens fails the way an unconfigured workstation does.
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Helpers
{
    /// <summary>A certificate on a token: its name (the user) and how PIN and biometry apply.</summary>
    public class Pkcs11Certificate
    {
        public string Name { get; init; }

        public TmPasswordState PinAttr { get; init; }

        public TmPasswordState BioAttr { get; init; }
    }

    public static class Pkcs11
    {
        /// <summary>The certificates of the connected tokens; fails when no PKCS#11 module is configured.</summary>
        public static IReadOnlyList<Pkcs11Certificate> GetAvailableCertificates()
            => throw new System.InvalidOperationException("PKCS#11 module is not available (bad config)");
    }
}
