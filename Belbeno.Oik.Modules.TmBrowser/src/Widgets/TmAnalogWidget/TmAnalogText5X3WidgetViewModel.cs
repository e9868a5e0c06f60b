/*
 * Registers a 5x3-tile analog text widget. It keeps the base caption handling but uses a larger
 * size and its own larger font scale.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

[Widget(
    FactoryId = FactoryIds.TmAnalogText5X3Widget,
    DocumentType = typeof(ITmAnalogText5X3Widget),
    FactoryName = "ТИ 5x3",
    GroupId = 11,
    OrderIx = 32)]
[ViewType(typeof(TmAnalogText5X3WidgetView))]
[Export(typeof(ITmAnalogText5X3Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmAnalogText5X3WidgetViewModel : TmAnalogTextBaseWidgetViewModel, ITmAnalogText5X3Widget
{
    [ImportingConstructor]
    public TmAnalogText5X3WidgetViewModel(IOikDataApi api) : base(api)
    {
        Width = 200;
        Height = 120;
        ColSpan = 5;
        RowSpan = 3;
    }

    /// <summary>
    /// The base runs first, so the caption flags are set and the base font size is assigned before
    /// this override replaces it.
    /// </summary>
    protected override void UpdateConfigProperties()
    {
        base.UpdateConfigProperties();
        // Example: Medium makes the base set 14, then this sets 28, so ConfigFontSize notifies
        // twice. A missing or foreign config gives 24.
        ConfigFontSize = (Config as TmAnalogTextWidgetSettings)?.FontSize switch
        {
            TmTagWidgetFontSize.Large  => 36,
            TmTagWidgetFontSize.Medium => 28,
            TmTagWidgetFontSize.Small  => 20,
            _ => 24
        };
    }
}
