/*
 * Shows a dialog for one accumulator. Refresh redraws the component when the bound TmAccum raises
 * PropertyChanged, and Dispose removes that handler from the same TmAccum.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public partial class SchemeTmAccumDialog : ComponentBase, IDisposable
{
  /// <summary>
  /// Holds a fixed set of six flags; because it is static, every dialog instance shares this one
  /// list.
  /// </summary>
  private static readonly List<TmFlags> FlagsToDisplay = new()
  {
    TmFlags.Unreliable,
    TmFlags.Invalid,
    TmFlags.ResChannel,
    TmFlags.Requested,
    TmFlags.ManuallyBlocked,
    TmFlags.ManuallySet,
  };

  [Parameter]
  [EditorRequired]
  public TmAccum TmAccum { get; set; } = null!;

  [Parameter]
  public EventCallback OnCloseRequested { get; set; }

  [Inject]
  private IInfrastructure Infrastructure { get; set; } = null!;

  private void Refresh(object? sender, EventArgs __)
  {
    StateHasChanged();
  }

  public void Dispose()
  {
    TmAccum.PropertyChanged -= Refresh;
  }
}
