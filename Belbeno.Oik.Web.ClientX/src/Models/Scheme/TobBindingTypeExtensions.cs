/*
 * Decides whether a binding type is shown when the scheme editor filters bindings by a
 * SchemeBindingsMode.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public static class TobBindingTypeExtensions
{
    public static bool FitsTo(this TobBindingType type, SchemeBindingsMode mode)
    {
        // None accepts every binding type, whether or not it is listed below.
        if(mode == SchemeBindingsMode.None)
            return true;

        switch(type)
        {
            case TobBindingType.TmMeasurement:
                return mode == SchemeBindingsMode.Measurement;
            case TobBindingType.TmDamageLocation :
                return mode == SchemeBindingsMode.DamageLocation;
            // Three binding types share the TechParam mode, and two share RelayProtection.
            case TobBindingType.TechParam:
            case TobBindingType.DocumentTech:
            case TobBindingType.TmTechParam:
                return mode == SchemeBindingsMode.TechParam;
            case TobBindingType.TmRelayProtection:
            case TobBindingType.DocumentRelayProtection:
                return mode == SchemeBindingsMode.RelayProtection;
            case TobBindingType.TmRegime:
                return mode == SchemeBindingsMode.Regime;
            // Unlisted types match only None, and no type maps to PortableGround, so that mode
            // filters out every binding.
            default:
                return false;
        }
    }
}
