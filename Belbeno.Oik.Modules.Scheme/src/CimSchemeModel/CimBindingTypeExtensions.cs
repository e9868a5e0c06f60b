/*
 * Decides whether a binding of a given type should be shown under a chosen scheme bindings mode.
 * The All mode accepts every type; otherwise each listed type belongs to exactly one mode.
 */
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    public static class CimBindingTypeExtensions
    {
        public static bool FitsTo(this CimBindingType type, CimSchemeBindingsMode mode)
        {
            if (mode == CimSchemeBindingsMode.All)
                return true;

            // Each case maps binding types to the single mode they fit. For example, Protection
            // fits only TechParam, and any type not listed here fits no mode except All.
            switch (type)
            {
                case CimBindingType.Telemeasurement:
                    return mode == CimSchemeBindingsMode.Measurement;

                case CimBindingType.TmAccum:
                    return mode == CimSchemeBindingsMode.DamageLocation;

                case CimBindingType.TlEkaRARE:
                case CimBindingType.TlEkaOldSara:
                case CimBindingType.Protection:
                    return mode == CimSchemeBindingsMode.TechParam;

                case CimBindingType.RelayProtection:
                case CimBindingType.RelayProtectionRssPart:
                    return mode == CimSchemeBindingsMode.RelayProtection;

                case CimBindingType.Regime:
                    return mode == CimSchemeBindingsMode.Regime;

                default:
                    return false;
            }
        }
    }
}
