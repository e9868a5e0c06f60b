/*
 * Dialog code-behind that edits a placard on a scheme element. It copies the placard's index,
 * comment, position and scale into a working config when it initializes. On change, it saves only
 * if a scale is selected and the service validates the new index, then asks the parent to close
 * the dialog.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme;

[Authorize]
public partial class SchemePlacardsEditDialog
{
  [Parameter, EditorRequired] public Element Element { get; set; } = default!;
  [Parameter, EditorRequired] public TmPlacard Placard { get; set; } = default!;

  [Parameter] public EventCallback OnCloseRequested { get; set; } = default!;

  [Inject] private IPlacardsService PlacardsService { get; set; } = default!;

  private PlacardConfig _config = default!;

  protected override void OnInitialized()
  {
    // Built once from the placard's current values, so later parameter updates don't rebuild it.
    _config = new(Placard.Index, Placard.Comment, Placard.Position, Placard.Scale);
  }

  private async Task OnClose()
  {
    await OnCloseRequested.InvokeAsync();
  }

  private async Task OnChange()
  {
    // With no selected scale, the save is skipped silently and the dialog stays open.
    var scale = _config.SelectedScales.FirstOrDefault();
    if (scale == null)
    {
      return;
    }

    // Both the new index and the placard's current index are passed. Any result other than Ok
    // aborts without closing or reporting.
    var validationResult = await PlacardsService.ValidatePlacard(Placard.TypeId, Placard.Type.Action, _config.Index, Placard.Index);
    if (validationResult != SchemePlacardValidationResult.Ok)
    {
      return;
    }

    // A null comment is sent as an empty string.
    await PlacardsService.UpdatePlacard(Element, Placard, _config.Index, _config.Comment ?? "", scale.Scale, _config.SelectedPosition);
    // Closing is requested only after the update completes.
    await OnCloseRequested.InvokeAsync();
  }
}
