
/*
 * Decides whether a CIM binding type should count under a scheme bindings mode, as an extension
 * method on the type, so a caller can filter bindings by the selected mode.
 */
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

public static class CimBindingTypeExtensions
{
    public static bool FitsTo(this CimBindingType type, SchemeBindingsMode mode)
    {

        // None mode accepts every binding type, so it is checked before the switch.
        if (mode == SchemeBindingsMode.None) return true;

        switch (type)
        {
            case CimBindingType.TmMeasurement:
                return mode == SchemeBindingsMode.Measurement;
            case CimBindingType.TmDamageLocation:
                return mode == SchemeBindingsMode.DamageLocation;

            // Plain, document and Tm tech parameters all fall under the single TechParam mode.
            case CimBindingType.TechParam:
            case CimBindingType.DocumentTech:
            case CimBindingType.TmTechParam:
                return mode == SchemeBindingsMode.TechParam;

            case CimBindingType.TmRelayProtection:
            case CimBindingType.DocumentRelayProtection:
                return mode == SchemeBindingsMode.RelayProtection;

            case CimBindingType.TmRegime:
                return mode == SchemeBindingsMode.Regime;
        }

        // Types not listed above match no mode other than None.
        return false;
    }
}
