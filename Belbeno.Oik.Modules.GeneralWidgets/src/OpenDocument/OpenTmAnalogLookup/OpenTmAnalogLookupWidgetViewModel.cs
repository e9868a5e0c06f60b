/*
 * Declares a single-tile button widget that opens the measurement monitoring document, with the
 * open behaviour inherited from OpenDocumentButton. The Widget attribute registers it under its
 * factory id for the widget editor. Because it is exported to MEF as non-shared, every placed
 * button is a separate instance with its own command target. The empty PrepareGroupsStepOfTheme
 * override replaces the base step with one that does nothing.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmAnalogLookup;

/// <summary>
/// Кнопка открытия контроля измерений
/// </summary>
[Widget(
    FactoryId = FactoryIds.OpenTmAnalogLookupWidget,
    DocumentType = typeof(IOpenTmAnalogLookupWidget),
    FactoryName = "Контроль измерений",
    OrderIx = 6,
    GroupId = 15,
    Glyph = '\U0000E13E'
)]
[ViewType(typeof(OpenTmAnalogLookupWidgetView))]
[Export(typeof(IOpenTmAnalogLookupWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenTmAnalogLookupWidgetViewModel : OpenDocumentButton, IOpenTmAnalogLookupWidget
{
    /// <inheritdoc />
    public override TileType TileType => TileType.Single;

    [ImportingConstructor]
    public OpenTmAnalogLookupWidgetViewModel()
    {
        // Points the inherited open commands at the measurement monitoring document.
        OverrideCommandTargets(VarKeys.TmAnalogLookup);

        // The fixed 40x40 size fits the one-tile layout declared by TileType.Single.
        Width = Height = 40;
    }

    /// <inheritdoc />
    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context) { }
}
