/*
 * Lets a signed-in user drill from telemetry channels to terminals to one TM type's tags, fetching
 * each level from the HTTP API on selection. Picking a channel clears the terminal list and tag
 * cache, then loads that channel's terminals. Picking a terminal or type calls EnsureTmTagsLoaded,
 * which fetches only a missing group. Groups are cached per terminal id until refreshed or the
 * channel changes, and a shared counter voids fetches overtaken by a later selection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTree;

[Authorize]
[Route("/tm-tree-browser")]
public partial class TmTreeBrowserPage : OikPage
{
    [Inject] private IOikHttpApi Api { get; set; }

    private List<TmChannel> _channels;
    private TmChannel _selectedChannel;

    private List<TmRtu> _rtus;
    private TmRtu _selectedRtu;

    private TmType _selectedTmType = TmType.Status;

    /// <summary>
    /// Bumped by every channel change and every started tag fetch; a fetch records the value it set
    /// and drops its result if the counter moved on meanwhile.
    /// </summary>
    private int _loadVersion;
    /// <summary>
    /// Keyed by RtuId and cleared whenever a channel is picked.
    /// </summary>
    private readonly Dictionary<int, RtuTmTags> _rtuTagsCache = new();

    /// <summary>
    /// Tm tags loaded for a single terminal (RTU/IED), per TM type. Groups are loaded on demand:
    /// only the group of the currently selected TM type is fetched.
    /// </summary>
    private class RtuTmTags
    {
        public List<TmStatus> Statuses { get; set; }
        public List<TmAnalog> Analogs { get; set; }
        public List<TmAccum> Accums { get; set; }

        /// <summary>
        /// A null list means not fetched yet; an empty list counts as loaded, so a terminal with no
        /// tags of a type is not fetched again.
        /// </summary>
        public bool HasLoaded(TmType tmType)
        {
            return tmType switch
            {
                TmType.Status => Statuses != null,
                TmType.Analog => Analogs != null,
                TmType.Accum => Accums != null,
                _ => false
            };
        }
    }

    /// <summary>
    /// Tm tags of the currently selected terminal, loaded on demand per TM type.
    /// </summary>
    private RtuTmTags CurrentRtuTmTags => GetRtuTmTags(_selectedRtu.RtuId);

    protected override async Task OnInitializedAsync()
    {
        SetTitleAndIcon(L.Nav_TmTreeBrowser, PageIcon.TmTree);

        try
        {
            _channels = await Api.GetTmChannels();
        }
        catch (Exception)
        {
            // Falls back to an empty list so the channel list is non-null after a failed fetch.
            _channels = new List<TmChannel>();
            ShowToastError(L.TmTree_LoadingError);
        }
    }

    private async Task SelectChannel(TmChannel channel)
    {
        _selectedChannel = channel;
        _selectedRtu = null;
        _rtus = null;
        _rtuTagsCache.Clear();
        // Incrementing here voids any tag fetch still running for the previous channel's terminal.
        _loadVersion++;
        StateHasChanged();

        try
        {
            _rtus = (await Api.GetTmRtus(channel.ChannelId)).rtus;
        }
        catch (Exception)
        {
            _rtus = new List<TmRtu>();
            ShowToastError(L.TmTree_LoadingError);
        }
    }

    private async Task SelectRtu(TmRtu rtu)
    {
        _selectedRtu = rtu;
        StateHasChanged();
        // Uses the current TM type, so a new terminal opens on the group last chosen.
        await EnsureTmTagsLoaded(_selectedTmType);
    }

    private async Task SelectTmType(TmType tmType)
    {
        if (_selectedTmType == tmType) return;
        _selectedTmType = tmType;
        StateHasChanged();
        await EnsureTmTagsLoaded(tmType);
    }

    /// <summary>
    /// Re-fetch tags of the currently selected TM type (does not affect other TM types).
    /// </summary>
    private async Task RefreshTelemetry()
    {
        if (_selectedChannel == null || _selectedRtu == null) return;

        var tags = GetRtuTmTags(_selectedRtu.RtuId);

        // Only the selected group is nulled, which makes HasLoaded false for it while the other
        // groups stay cached.
        switch (_selectedTmType)
        {
            case TmType.Status:
                tags.Statuses = null;
                break;
            case TmType.Analog:
                tags.Analogs = null;
                break;
            case TmType.Accum:
                tags.Accums = null;
                break;
        }

        StateHasChanged();

        await EnsureTmTagsLoaded(_selectedTmType);
    }

    /// <summary>
    /// Load the tags of the given TM type for the selected terminal, unless already loaded.
    /// </summary>
    private async Task EnsureTmTagsLoaded(TmType tmType)
    {
        if (_selectedChannel == null || _selectedRtu == null) return;

        var tags = GetRtuTmTags(_selectedRtu.RtuId);
        if (tags.HasLoaded(tmType)) return;

        // Example: the counter is at 4 and this fetch takes 5; if the user picks another type or
        // terminal before it answers, that fetch takes 6, so this one sees 5 != 6 and discards its
        // list without rerendering.
        var version = ++_loadVersion;

        try
        {
            switch (tmType)
            {
                case TmType.Status:
                    var statuses = (await Api.GetTmStatuses(_selectedChannel.ChannelId, _selectedRtu.RtuId)).statuses;
                    if (version != _loadVersion) return;
                    tags.Statuses = statuses;
                    break;

                case TmType.Analog:
                    var analogs = (await Api.GetTmAnalogs(_selectedChannel.ChannelId, _selectedRtu.RtuId)).analogs;
                    if (version != _loadVersion) return;
                    tags.Analogs = analogs;
                    break;

                case TmType.Accum:
                    var accums = (await Api.GetTmAccums(_selectedChannel.ChannelId, _selectedRtu.RtuId)).accums;
                    if (version != _loadVersion) return;
                    tags.Accums = accums;
                    break;
            }
        }
        catch (Exception)
        {
            // On failure the group stays null, so the next selection of this type or a refresh
            // tries again.
            ShowToastError(L.TmTree_LoadingError);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Creates and stores an empty entry on first lookup, so callers always get a non-null object
    /// for the id.
    /// </summary>
    private RtuTmTags GetRtuTmTags(int rtuId)
    {
        if (_rtuTagsCache.TryGetValue(rtuId, out var tags))
            return tags;

        tags = new RtuTmTags();
        _rtuTagsCache[rtuId] = tags;
        return tags;
    }

    private static string ListItemClass(bool isSelected)
    {
        return isSelected
            ? "bg-button-color text-inverted-text-color"
            : "text-button-color hover:bg-button-flat-hover-color";
    }
}
