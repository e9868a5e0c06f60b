/*
 * Turns scheme binding modes into localized display text and decides whether a TobBindingType may
 * be used under a given SchemeBindingsMode. The two extension classes share no state. FitsTo
 * accepts every type when the mode is None, and otherwise matches each family of binding types to
 * exactly one mode.
 */
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme
{
    public static class SchemeBindingsModeExtensions
    {
        /// <summary>
        /// A mode without a case falls back to its enum member name from ToString, so it shows its
        /// identifier instead of throwing.
        /// </summary>
        public static string ToDisplayName(this SchemeBindingsMode value)
        {
            return value switch
            {
                SchemeBindingsMode.None => Resources.Localization.L.Scheme__BindingsMode_None,
                SchemeBindingsMode.Measurement => Resources.Localization.L.Scheme__BindingsMode_Measurement,
                SchemeBindingsMode.DamageLocation => Resources.Localization.L.Scheme__BindingsMode_DamageLocation,
                SchemeBindingsMode.TechParam => Resources.Localization.L.Scheme__BindingsMode_TechParam,
                SchemeBindingsMode.RelayProtection => Resources.Localization.L.Scheme__BindingsMode_RelayProtection,
                SchemeBindingsMode.Regime => Resources.Localization.L.Scheme__BindingsMode_Regime,
                SchemeBindingsMode.PortableGround => Resources.Localization.L.Scheme__BindingsMode_PortableGround,
                _ => value.ToString()
            };
        }
    }

    public static class TobBindingTypeExtensions
    {
        public static bool FitsTo(this Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType type, SchemeBindingsMode mode)
        {
            // mode=None — режим привязки не задан, щипать разрешено любой тип привязки
            if (mode == SchemeBindingsMode.None) return true;

            // Several binding types share one mode: DocumentTech with TechParam returns true, but
            // DocumentTech with Regime returns false. No case compares against PortableGround, so
            // under that mode every type yields false.
            return type switch
            {
                Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType.TmMeasurement => mode == SchemeBindingsMode.Measurement,
                Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType.TmDamageLocation => mode == SchemeBindingsMode.DamageLocation,
                Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType.TechParam 
               or Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType.DocumentTech
               or Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType.TmTechParam => mode == SchemeBindingsMode.TechParam,
                Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType.TmRelayProtection
                or Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType.DocumentRelayProtection => mode == SchemeBindingsMode.RelayProtection,
                Belbeno.Oik.Web.ClientX.Models.Tm.TobBindingType.TmRegime => mode == SchemeBindingsMode.Regime,
                _ => false // остальные типы — щипать запрещено
            };
        }
    }
}
