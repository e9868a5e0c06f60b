/*
 * Inner screen for a polyline entity whose point list is edited by a LocationCollectionScreen
 * configured from Data.Points on each show. OK is forwarded to that child after the base screen
 * runs, and its errors are checked before the base screen's.
 */
using AppBaseNs.UiServices;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class SpecificScreen4Polyline : InnerScreen
    {
        public EditableEntity4Polyline Data { get; set; }
        public LocationCollectionScreen PointsScreen { get; private set; }


        public SpecificScreen4Polyline()
        {
            OverrideViewType(typeof(SpecificScreen4PolylineView));
        }
        protected override void OnShowBefore()
        {
            // Data must be set before showing, since the points are read here.
            PointsScreen = new LocationCollectionScreen();
            PointsScreen.Configure(Data.Points);
        }
        protected override void OnShowAfter(bool dialogResult) { }
        public override void OnOkBegin()
        {
            base.OnOkBegin();
            PointsScreen.OnOkBegin();
        }
        public override bool HasErrors() => PointsScreen.HasErrors() || base.HasErrors();
    }
}
