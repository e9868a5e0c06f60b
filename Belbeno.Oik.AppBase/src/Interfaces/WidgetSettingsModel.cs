/*
 * Binds the generic settings input model and its nested category, group and part types to
 * IWidgetTool. This gives named non-generic types that add no members.
 */
using AppBaseNs.UiServices;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Interfaces
{
    public class WidgetSettingsModel : SettingsInputModel<IWidgetTool>
    {
        /// <summary>
        /// The document role is only passed on to the base model.
        /// </summary>
        public WidgetSettingsModel(DocumentRole documentRole) : base(documentRole)
        {
        }
    }
    public class WidgetSettingsCategory : SettingsInputModel<IWidgetTool>.Category
    {
    }
    public class WidgetSettingsGroup : SettingsInputModel<IWidgetTool>.Group
    {
    }
    public class WidgetSettingsPart : SettingsInputModel<IWidgetTool>.Part
    {
    }
}
