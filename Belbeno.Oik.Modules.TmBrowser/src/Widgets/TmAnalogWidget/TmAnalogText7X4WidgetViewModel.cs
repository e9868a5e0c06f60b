/*
 * Registers the largest analog text tile, sized 280x160 over seven columns and four rows. Config
 * loading and caption flags come from the text base class, and only the font sizes are replaced.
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

/// <summary>
/// NonShared gives each placed tile its own view model. OrderIx 33 follows the 5x3 tile's 32 within
/// group 11.
/// </summary>
[Widget(
    FactoryId = FactoryIds.TmAnalogText7X4Widget,
    DocumentType = typeof(ITmAnalogText7X4Widget),
    FactoryName = "ТИ 7x4",
    GroupId = 11,
    OrderIx = 33)]
[ViewType(typeof(TmAnalogText7X4WidgetView))]
[Export(typeof(ITmAnalogText7X4Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TmAnalogText7X4WidgetViewModel : TmAnalogTextBaseWidgetViewModel, ITmAnalogText7X4Widget
{
    [ImportingConstructor]
    public TmAnalogText7X4WidgetViewModel(IOikDataApi api) : base(api)
    {
        // Same 40-per-cell scale: 7 columns give 280 and 4 rows give 160.
        Width = 280;
        Height = 160;
        ColSpan = 7;
        RowSpan = 4;
    }

    protected override void UpdateConfigProperties()
    {
        // The base call must come first, because it sets the caption flags and a smaller size,
        // such as 18 for Large. The switch below then overwrites that size.
        base.UpdateConfigProperties();
        // Sizes are exactly 1.5 times the 5x3 tile's, e.g. Large 36 becomes 54. The default 36
        // applies when there is no text config.
        ConfigFontSize = (Config as TmAnalogTextWidgetSettings)?.FontSize switch
        {
            TmTagWidgetFontSize.Large  => 54,
            TmTagWidgetFontSize.Medium => 42,
            TmTagWidgetFontSize.Small  => 30,
            _ => 36
        };
    }
}
