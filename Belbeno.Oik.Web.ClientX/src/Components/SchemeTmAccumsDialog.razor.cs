/*
 * Shows several accumulators in a dialog, ordered by address, and exposes OnTmAddrFocusRequested
 * to the parent. OnInitialized fills the private _accums list once, and Refresh redraws the
 * component on any accumulator's PropertyChanged.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public partial class SchemeTmAccumsDialog : ComponentBase, IDisposable
{
  [Parameter]
  [EditorRequired]
  public List<TmAccum> TmAccums { get; set; } = new();

  [Parameter]
  [EditorRequired]
  public EventCallback<TmAddr> OnTmAddrFocusRequested { get; set; }

  [Parameter]
  public EventCallback OnCloseRequested { get; set; }

  protected override void OnInitialized()
  {
    // This runs once per component instance, so later changes to the TmAccums parameter neither
    // refill nor reorder _accums. The default OrderBy comparer needs TmAddr to be comparable.
    _accums.AddRange(TmAccums.OrderBy(tag => tag.TmAddr));
  }

  private void Refresh(object? sender, EventArgs __)
  {
    StateHasChanged();
  }

  private readonly List<TmAccum> _accums = new();

  private void SubscribeToTmChanges()
  {
    foreach (TmAccum accum in _accums)
    {
      accum.PropertyChanged += Refresh;
    }
  }

  private void UnsubscribeFromTmChanges()
  {
    foreach (TmAccum accum in _accums)
    {
      accum.PropertyChanged -= Refresh;
    }
  }

  public void Dispose()
  {
  }
}
