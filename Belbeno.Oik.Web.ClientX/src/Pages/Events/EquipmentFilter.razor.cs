/*
 * Builds a two-level tree of channels and their RTUs for a Telerik tree view, lets the user check
 * and expand items, and reports the checked ids back to the parent when the filter closes. The
 * data is loaded once into a dictionary keyed by item id. OnParametersSet maps incoming ids onto
 * checked and expanded items. On close, a checked channel stands for all its RTUs, so those RTUs
 * are left out of the reported ids.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

using System.Text.RegularExpressions;

namespace Belbeno.Oik.Web.ClientX.Pages.Events;

[Authorize]
public partial class EquipmentFilter
{
    private TelerikTreeView _ref = default!;

    [Inject]
    public IOikHttpApi Api { get; set; } = default!;

    [Parameter]
    public IEnumerable<string> CheckedItems { get; set; } = Enumerable.Empty<string>();

    [Parameter]
    public EventCallback<IEnumerable<string>> CheckedItemsUpdated { get; set; }

    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public EventCallback<bool> VisibleChanged { get; set; }

    /// <summary>
    /// Keyed by item id: a channel id as text, or "channel:rtu" for an RTU.
    /// </summary>
    private Dictionary<string, Item> _treeItemsDict = new();

    private IEnumerable<Item> TreeItems => _treeItemsDict.Values;

    private IEnumerable<object> _checkedItems = Enumerable.Empty<object>();

    private IEnumerable<object> _expandedItems = Enumerable.Empty<object>();

    private readonly Regex _chRegex = new("^\\d{1,3}$", RegexOptions.Compiled);

    protected override async Task OnInitializedAsync()
    {
        (List<TmChannel> chList, List<TmRtu> rtuList) = await Api.GetTmChannelsAndRtus();

        foreach(TmChannel ch in chList)
        {
            // Dictionary.Add throws if two channels share an id.
            _treeItemsDict.Add(ch.ChannelId.ToString(), new Item { Id = ch.ChannelId.ToString(), Text = ch.Name });
        }

        foreach(TmRtu rtu in rtuList)
        {
            // For example, channel 3 with RTU 12 gives the id "3:12" and the parent id "3".
            Item item = new()
            {
                Id = $"{rtu.ChannelId}:{rtu.RtuId}",
                ParentId = rtu.ChannelId.ToString(),
                HasChildren = false,
                Text = rtu.Name
            };
            _treeItemsDict.Add(item.Id, item);

            // Channels are all added before any RTU, so the parent is found whenever the RTU's
            // channel was returned. Otherwise the RTU keeps a parent id that matches no item.
            if(_treeItemsDict.TryGetValue(item.ParentId, out Item? parent))
            {
                parent.HasChildren = true;
            }
        }
    }

    protected override void OnParametersSet()
    {
        // With no incoming ids, both the checked and the expanded state are reset.
        if(!CheckedItems.Any())
        {
            _checkedItems = Enumerable.Empty<object>();
            _expandedItems = Enumerable.Empty<object>();
            return;
        }

        var checkedItems = new List<Item>();
        var expandedItems = new List<Item>();

        foreach (string itemId in CheckedItems)
        {
            if (_treeItemsDict.TryGetValue(itemId, out Item? item))
            {
                checkedItems.Add(item);
                // Checking a channel id also checks every RTU under it.
                checkedItems.AddRange(_treeItemsDict.Values.Where(x => x.ParentId == itemId));

                // A checked channel expands itself, and a checked RTU expands its channel. The
                // lists may hold the same item more than once.
                if (item.ParentId == null)
                {
                    expandedItems.Add(item);
                }
                else
                {
                    if (_treeItemsDict.TryGetValue(item.ParentId, out Item? parent))
                    {
                        expandedItems.Add(parent);
                    }
                }
            }
        }

        _checkedItems = checkedItems;
        _expandedItems = expandedItems;
    }

    private void CheckAll()
    {
        // Checks every channel and RTU.
        _checkedItems = TreeItems;
    }

    private void ClearAll()
    {
        _checkedItems = Enumerable.Empty<object>();
    }

    private void OnDoubleClick(TreeViewItemDoubleClickEventArgs obj)
    {
        if (obj.Item is not Item item)
        {
            return;
        }

        // Double-clicking toggles whether the clicked item is expanded.
        var expandedItems = _expandedItems.Cast<Item>().ToList();

        if (expandedItems.Contains(item))
        {
            expandedItems.Remove(item);
        }
        else
        {
            expandedItems.Add(item);
        }

        _expandedItems = expandedItems;
    }

    private async Task Close()
    {
        // The selection is reported before the parent is told the filter is hidden.
        await OnClose();
        await VisibleChanged.InvokeAsync(false);
    }

    private async Task OnClose()
    {
        // Channel ids are one to three digits. RTU ids contain a colon, so they never match.
        var channels = _checkedItems.Cast<Item>().Where(x => _chRegex.IsMatch(x.Id));

        // For example, with "3", "3:12" and "5:1" checked, "3:12" is dropped because its channel
        // is checked, and "3" and "5:1" are reported.
        IEnumerable<string> checkedChildItems = _checkedItems.Cast<Item>()
            .Where(x => channels.All(y => x.ParentId != y.Id))
            .Select(x => x.Id);

        await CheckedItemsUpdated.InvokeAsync(checkedChildItems);
    }

    private async Task OnDialogVisibilityChange(bool newValue)
    {
        // Closing through the dialog itself also reports the selection before the visibility
        // change.
        if (!newValue)
        {
            await OnClose();
        }

        await VisibleChanged.InvokeAsync(newValue);
    }

    private class Item
    {
        public string Id { get; init; } = string.Empty;

        public string? ParentId { get; init; }

        public string Text { get; init; } = string.Empty;

        public bool HasChildren { get; set; }
    }
}
