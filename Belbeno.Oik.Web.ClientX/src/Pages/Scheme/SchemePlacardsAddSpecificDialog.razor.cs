/*
 * Installs a placard whose action (ground, gap or other) is fixed by the parent. The placard type
 * is chosen at initialization as the first infrastructure type with that action. If none matches,
 * the dialog asks to close. For a ground placard on an element that permits ground, the scale and
 * position come from the element's preset, not from the user's config. The placard is validated
 * first, then added, and after a successful add the dialog asks to close.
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

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme;

[Authorize]
public partial class SchemePlacardsAddSpecificDialog : ComponentBase
{
    private PlacardConfig _config = new();
    private TmPlacardType? _type;

    [Parameter, EditorRequired]
    public Element? Element { get; set; }

    [Parameter, EditorRequired] public TmPlacardAction PlacardsAction { get; set; }

    [Parameter] public EventCallback OnCloseRequested { get; set; }

    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private IPlacardsService PlacardsService { get; set; } = null!;

    /// <summary>
    /// For example, a Ground action on an element with a display name gives "Установка ", then the
    /// ground phrase, then the quoted name.
    /// </summary>
    private string Header => "Установка " + TypeHeader + NameHeader;

    private string NameHeader => Element!.DisplayName.IsNullOrEmpty() ? "" : $" на \"{Element.DisplayName}\"";

    /// <summary>
    /// The default arm covers None and every action other than Ground and Gap.
    /// </summary>
    private string TypeHeader => PlacardsAction switch
    {
        TmPlacardAction.Ground => "переносного зазмеления",
        TmPlacardAction.Gap => "расшиновки",
        _ => "плаката/значка"
    };

    private bool IsSimpleConfigNeeded => Element!.IsGroundPermitted
                                         && PlacardsAction == TmPlacardAction.Ground;

    protected override async Task OnInitializedAsync()
    {
        // Because None is excluded, a PlacardsAction of None never finds a type and the dialog
        // closes.
        _type = Infrastructure.PlacardTypes.Values.FirstOrDefault(x => x.Action == PlacardsAction && x.Action != TmPlacardAction.None);
        if(_type == null)
        {
            // Requesting close does not stop the component. OnInstall still guards against a null
            // _type.
            await OnCloseRequested.InvokeAsync();
        }
    }

    private async Task OnClose()
    {
        await OnCloseRequested.InvokeAsync();
    }

    private async Task OnInstall()
    {
        // For a ground placard on an element with permitted ground, scale and position come from its preset placard
        // instead of the user's config.
        var selectedScale = IsSimpleConfigNeeded
            ? Element!.PermittedGround!.Placard!.Scale
            : _config.SelectedScales.FirstOrDefault()?.Scale;
        // A null scale means the user has not selected one in config mode.
        if (_type == null || selectedScale == null)
        {
            return;
        }

        var validateResult = await PlacardsService.ValidatePlacard(_type.Id, _type.Action, _config.Index);
        if (validateResult != SchemePlacardValidationResult.Ok)
        {
            return;
        }

        // Position uses the same condition as scale, so both always come from the same source.
        var position = IsSimpleConfigNeeded
            ? Element!.PermittedGround!.Placard!.Position
            : _config.SelectedPosition;
        // A null comment is sent as an empty string.
        await PlacardsService.AddPlacard(Element!, _type, _config.Index, _config.Comment ?? "",
            selectedScale.Value, position);
        await OnCloseRequested.InvokeAsync();
    }
}
