/*
 * Inner screen for a rectangle entity that wraps Data.Location in a LocationScreen on show,
 * forwards OK to it so its pending edits are committed, and counts its errors as well as the base
 * screen's.
 */
using AppBaseNs.UiServices;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class SpecificScreen4Rectangle : InnerScreen
    {
        public EditableEntity4Rectangle Data { get; set; }
        public LocationScreen LocationScreen { get; private set; }
        public SpecificScreen4Rectangle()
        {
            OverrideViewType(typeof(SpecificScreen4RectangleView));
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
