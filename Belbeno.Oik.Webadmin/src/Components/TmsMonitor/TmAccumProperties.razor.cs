/*
 * Backs a Blazor component that shows an accumulator tag and lets the user act on it. Each
 * parameter update looks up a TMS connection by PipeName. Acknowledging, toggling a flag and
 * editing the value go through that connection or TmService, and then raise OnUpdateRequest so the
 * parent can refresh the tag. Removing the tag from a user list is reached through a context menu
 * and raises OnRemoveFromUserListRequested with the list name and the tag.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Models.Monitors;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public partial class TmAccumProperties
{
  [Parameter]
  [EditorRequired]
  public TmAccum? TmAccum { get; set; }

  [Parameter]
  public string? UserListName { get; set; }

  [Parameter]
  public string PipeName { get; set; } = string.Empty;
  
  [Parameter]
  public EventCallback<TmTag> OnUpdateRequest { get; set; }
  
  [Parameter]
  public EventCallback OnOpenRetroRequest { get; set; }
  
  [Parameter]
  public EventCallback<TmTag> OnAddToUserListRequested { get; set; }
  
  [Parameter]
  public EventCallback<RemoveFromListArgs> OnRemoveFromUserListRequested { get; set; }
  
  [Parameter]
  public EventCallback ServiceDataClicked { get; set; }

  [Inject]
  public ITmService TmService { get; set; } = null!;
  
  private ITmsConnection? _tmsConn;
  
  /// <summary>
  /// Static, so every instance of the component shares this one fixed list of flags.
  /// </summary>
  private static readonly List<TmFlags> FlagsToDisplay = new()
  {
    TmFlags.Suppressed,
    TmFlags.BlkBase,
    TmFlags.BlkLocal,
    TmFlags.Invalid,
    TmFlags.SubBad,
    TmFlags.Local,
  };

  /// <summary>
  /// True if there is no connection or no tag, the tag is already acknowledged, or the user lacks
  /// the AckSignal permission.
  /// </summary>
  private bool AckDisabled => 
       _tmsConn                     == null 
    || TmAccum                      == null 
    || TmAccum.IsUnacked            == false
    || _tmsConn.UserInfo.HasAccess(TmUserPermissions.AckSignal) == false;

  private Telerik.Blazor.Components.TelerikContextMenu<ContextMenuItem> _ref = null!;

  private IEnumerable<ContextMenuItem> _menuItems = Enumerable.Empty<ContextMenuItem>();

  protected override void OnParametersSet()
  {
    // Looked up again on every parameter update, so a new PipeName takes effect; the result may be
    // null, and each action checks for that.
    _tmsConn = OikConn.GetTmsConnection(PipeName);
  }
  
  private async Task Ack()
  {
    if (_tmsConn == null || TmAccum == null)
      return;
    
    var result = await _tmsConn.TmsApi.AckTag(TmAccum.TmAddr);

    // A failed acknowledgement shows an error and skips OnUpdateRequest, so the parent is not
    // asked to refresh.
    if (result == false)
    {
      PopupService.ShowToastError(L.TmTagProperties__Error_AckFailed);
      return;
    }

    PopupService.ShowToast(L.TmTagProperties__Message_AckSuccessfull);
    await OnUpdateRequest.InvokeAsync(TmAccum);
  }

  private async Task OnToggled(TmFlags flag)
  {
    if (_tmsConn == null || TmAccum == null)
      return;
    
    // Toggles the flag: for example, a tag that has Invalid gets it cleared, and one without it
    // gets it set; OnUpdateRequest is raised either way.
    if (TmAccum.HasFlag(flag))
      await _tmsConn.TmsApi.ClearTagFlags(TmAccum, flag);
    else
      await _tmsConn.TmsApi.SetTagFlags(TmAccum, flag);
    
    await OnUpdateRequest.InvokeAsync(TmAccum);
  }

  private async Task EditValue()
  {
    if (TmAccum == null || _tmsConn == null)
      return;
    
    await TmService.SetAccum(TmAccum, _tmsConn.PipeName);

    await OnUpdateRequest.InvokeAsync(TmAccum);
  }

  private async Task DeleteFromList()
  {
    // With no list name nothing is raised, so removal only works when the tag is shown as part of
    // a user list.
    if (UserListName == null || TmAccum == null)
      return;
    
    var args = new RemoveFromListArgs
    {
      ListName = UserListName,
      Tag = TmAccum
    };
    await OnRemoveFromUserListRequested.InvokeAsync(args);
  }

  private async Task OpenSubMenu(MouseEventArgs obj)
  {
    // The menu is rebuilt with one entry each time it opens; _ref must already be bound to the
    // menu.
    _menuItems = new List<ContextMenuItem>
    {
      new DeleteItem
      {
        Text = L.TmTagProperties__Button_RemoveFromUserList
      },
    };
    await _ref.ShowAsync(obj.ClientX, obj.ClientY);
  }

  private async Task HandleSubmenuItemClick(ContextMenuItem item)
  {
    // Matches on the item's type rather than its localized text.
    if (item is DeleteItem)
    {
      await DeleteFromList();
    }
  }

  private abstract class ContextMenuItem
  {
    public string Text { get; init; } = string.Empty;
  }
  
  private class DeleteItem : ContextMenuItem { }
}
