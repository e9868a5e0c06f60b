/*
 * Inner screen for a line entity with one LocationScreen per end point, both created from Data
 * when the screen is about to show.
 */
using AppBaseNs.UiServices;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class SpecificScreen4Line : InnerScreen
    {
        public EditableEntity4Line Data { get; set; }
        public LocationScreen Point1Screen { get; private set; }
        public LocationScreen Point2Screen { get; private set; }


        public SpecificScreen4Line()
        {
            OverrideViewType(typeof(SpecificScreen4LineView));
        }
        protected override void OnShowBefore()
        {
            Point1Screen = new LocationScreen(Data.Point1);
            Point2Screen = new LocationScreen(Data.Point2);
        }
        protected override void OnShowAfter(bool dialogResult) { }
        /// <summary>
        /// The base screen runs first, then each point screen commits its pending input.
        /// </summary>
        public override void OnOkBegin()
        {
            base.OnOkBegin();
            Point1Screen.OnOkBegin();
            Point2Screen.OnOkBegin();
        }
        /// <summary>
        /// An error in either point counts like a base error, and the check stops at the first
        /// error found.
        /// </summary>
        public override bool HasErrors() => Point1Screen.HasErrors() || Point2Screen.HasErrors() || base.HasErrors();
    }
}
