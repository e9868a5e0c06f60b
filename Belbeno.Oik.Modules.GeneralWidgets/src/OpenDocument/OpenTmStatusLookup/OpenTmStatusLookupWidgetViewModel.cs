/*
 * Declares a single-tile button widget that opens the signal monitoring document, inheriting its
 * open commands from OpenDocumentButton. The Widget attribute registers it for the widget editor,
 * and the MEF export is non-shared, so each placed button is its own instance. It needs no
 * injected services. The empty PrepareGroupsStepOfTheme override replaces the base step with a
 * no-op.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmStatusLookup;

/// <summary>
/// Кнопка открытия контроля сигналов
/// </summary>
[Widget(
    FactoryId = FactoryIds.OpenTmStatusLookupWidget,
    DocumentType = typeof(IOpenTmStatusLookupWidget),
    FactoryName = "Контроль сигналов",
    OrderIx = 5,
    GroupId = 15,
    Glyph = '\U0000E13E'
)]
[ViewType(typeof(OpenTmStatusLookupWidgetView))]
[Export(typeof(IOpenTmStatusLookupWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenTmStatusLookupWidgetViewModel : OpenDocumentButton, IOpenTmStatusLookupWidget
{
    /// <inheritdoc />
    public override TileType TileType => TileType.Single;

    /// <summary>
    /// MEF calls this parameterless constructor, so nothing has to be imported to build the button.
    /// </summary>
    [ImportingConstructor]
    public OpenTmStatusLookupWidgetViewModel()
    {
        // Points the inherited open commands at the signal monitoring document.
        OverrideCommandTargets(VarKeys.TmStatusLookup);

        // The fixed 40x40 size fits the one-tile layout declared by TileType.Single.
        Width = Height = 40;
    }

    /// <inheritdoc />
    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context) { }
}
