/*
 * Two stateless FSK tile widgets, 1x1 and 2x2, that carry only registration data, a tile type and
 * a fixed size. They take no services and neither poll nor react to any event. The 2x2 variant
 * doubles the pixel size and spans two grid columns and rows.
 */
using System;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.Ui.Widgets;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Fsk.FskStaticWidget
{
    #region 1x1

    [Widget(FactoryId = FactoryIds.FskStatic1X1Widget,
        DocumentType = typeof(IFskStatic1X1Widget),
        FactoryName = "ФСК 1x1",
        OrderIx = 1,
        GroupId = 16)]
    [Export(typeof(IFskStatic1X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class FskStatic1X1WidgetViewModel : LightDocument, IFskStatic1X1Widget
    {
        public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Double;

        /// <summary>
        /// The parameterless constructor is the one marked for MEF to call when it creates each
        /// non-shared instance. It only sets a 40 by 40 size.
        /// </summary>
        [ImportingConstructor]
        public FskStatic1X1WidgetViewModel()
        {
            Width = 40;
            Height = 40;
        }

        /// <summary>
        /// Left empty, so this widget contributes nothing at this step.
        /// </summary>
        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
        }
    }

    #endregion


    #region 2x2

    [Widget(FactoryId = FactoryIds.FskStatic2X2Widget,
        DocumentType = typeof(IFskStatic2X2Widget),
        FactoryName = "ФСК 2x2",
        OrderIx = 2,
        GroupId = 16)]
    [Export(typeof(IFskStatic2X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class FskStatic2X2WidgetViewModel : LightDocument, IFskStatic2X2Widget
    {
        public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Double;

        [ImportingConstructor]
        public FskStatic2X2WidgetViewModel()
        {
            // 80 by 80 with two columns and two rows, twice the 1x1 tile in each direction.
            Width = 80;
            Height = 80;
            ColSpan = 2;
            RowSpan = 2;
        }

        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
        }
    }

    #endregion
}
