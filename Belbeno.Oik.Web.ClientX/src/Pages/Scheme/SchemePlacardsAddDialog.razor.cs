/*
 * Dialog for picking a placard type, scale, position, index and comment, then installing the
 * placard on a scheme element. The type list is filled once at initialization. Install uses only
 * the first selected type and the first selected scale. It validates them through the placards
 * service before adding, then asks the parent to close. If any selection is missing or validation
 * does not return Ok, install returns without feedback and the dialog stays open.
 */
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme;

[Authorize]
public partial class SchemePlacardsAddDialog : ComponentBase
{
    private PlacardConfig _config = new();
    private readonly List<TmPlacardType> _placardTypes = new();
    private IEnumerable<TmPlacardType> _selectedPlacardTypes = Enumerable.Empty<TmPlacardType>();

    [Parameter, EditorRequired]
    public Element? Element { get; set; }

    [Parameter] public EventCallback OnCloseRequested { get; set; }

    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private IPlacardsService PlacardsService { get; set; } = null!;

    /// <summary>
    /// Gives an empty suffix when the element has no display name, otherwise a suffix with the name
    /// in quotes.
    /// </summary>
    private string NameHeader => Element!.DisplayName.IsNullOrEmpty() ? "" : $" на \"{Element.DisplayName}\"";

    protected override void OnInitialized()
    {
        // Only types that have an SVG icon are offered. The list is added to, not replaced, so it
        // relies on OnInitialized running once.
        _placardTypes.AddRange(Infrastructure.PlacardTypes.Values
            .Where(x=> !x.SvgIcon.IsNullOrEmpty()));
    }

    private async Task OnClose()
    {
        await OnCloseRequested.InvokeAsync();
    }

    private async Task OnInstall()
    {
        // The grid selection may hold several types, but only the first is installed.
        var selectedType = _selectedPlacardTypes.FirstOrDefault();
        var selectedScale = _config.SelectedScales.FirstOrDefault();
        if (selectedType == null || selectedScale == null)
        {
            return;
        }

        // Validation looks only at type id, action and index. Scale, position and comment are not
        // checked here.
        var validateResult = await PlacardsService.ValidatePlacard(selectedType.Id, selectedType.Action, _config.Index);
        if (validateResult != SchemePlacardValidationResult.Ok)
        {
            return;
        }

        await PlacardsService.AddPlacard(Element!, selectedType, _config.Index, _config.Comment, selectedScale.Scale,
            _config.SelectedPosition);
        await OnCloseRequested.InvokeAsync();
    }

    private void OnRowRenderHandler(GridRowRenderEventArgs args)
    {
    }
}
