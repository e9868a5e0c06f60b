/*
 * Inner screen that edits a shape's regular and highlight fills. Before showing, it builds one
 * resource-descriptor editor per fill from the data's collection and current value. After a
 * confirmed dialog, it writes both editor results back into Data.
 */
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Map.Model;


namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class ShapeGeneralScreen : InnerScreen
    {
        public IShapeGeneralScreenData Data { get; set; }
        public ResourceDescriptorScreen RegularFillScreen { get; private set; }
        public ResourceDescriptorScreen HighlightFillScreen { get; private set; } // Подсветка в режиме просмотра / редактирования


        public ShapeGeneralScreen()
        {
            OverrideViewType(typeof(ShapeGeneralView));
        }
        protected override void OnShowBefore()
        {
            // The editors are rebuilt on every show, so Data must be set beforehand.
            RegularFillScreen = new ResourceDescriptorScreen { IsCompact = false };
            RegularFillScreen.Configure(Data.RegularFillCollection, true, Data.ShapeFill);
            HighlightFillScreen = new ResourceDescriptorScreen { IsCompact = false };
            HighlightFillScreen.Configure(Data.HighlightFillCollection, true, Data.HighlightShapeFill);
        }
        protected override void OnShowAfter(bool dialogResult)
        {
            // A cancelled dialog leaves ShapeFill and HighlightShapeFill untouched.
            if (!dialogResult) return;
            Data.ShapeFill = RegularFillScreen.GetResult();
            Data.HighlightShapeFill = HighlightFillScreen.GetResult();
        }
    }
}
