/*
 * Names the categories that CIM scheme bindings can be filtered by. Each member except All carries
 * a short display label in its Description attribute.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    public enum CimSchemeBindingsMode
    {
        [Description("ДОП")]
        None,

        [Description("ИЗМ")]
        Measurement,

        [Description("ОМП")]
        DamageLocation,

        [Description("ТЕХ")]
        TechParam,

        [Description("РЗА")]
        RelayProtection,

        [Description("РЕЖ")]
        Regime,

        [Description("ПЗ")]
        PortableGround,

        All
    }
}
