/*
 * Inner screen for an ellipse entity that wraps Data.Location in a LocationScreen on show,
 * forwards OK to it so its pending edits are committed, and counts its errors as well as the base
 * screen's.
 */
using AppBaseNs.UiServices;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class SpecificScreen4Ellipse : InnerScreen
    {
        public EditableEntity4Ellipse Data { get; set; }
        public LocationScreen LocationScreen { get; private set; }
        public SpecificScreen4Ellipse()
        {
            OverrideViewType(typeof(SpecificScreen4EllipseView));
        }
        protected override void OnShowBefore()
        {
            LocationScreen = new LocationScreen(Data.Location);
        }
        protected override void OnShowAfter(bool dialogResult) { }
        public override void OnOkBegin()
        {
            base.OnOkBegin();
            LocationScreen.OnOkBegin();
        }
        public override bool HasErrors() => LocationScreen.HasErrors() || base.HasErrors();
    }
}
