/*
 * Page that searches analogs with a user-edited filter. ApplyFilter snapshots the edited _filter
 * into _currentFilter, and UpdateAnalogs sends that snapshot to the API, stores the returned list
 * and reports the outcome in a toast. The filter is saved into Infrastructure on Dispose and read
 * back in OnInitialized, so it survives leaving and reopening the page. Loaded results are not
 * saved, so after reopening, the list stays empty until the filter is applied again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmLookup;

[Authorize]
[Route("/tm-analog-lookup")]
public partial class TmAnalogLookupPage : OikPage, IDisposable
{
    [Inject]
    private IOikHttpApi Api { get; set; }

    [Inject]
    private IInfrastructure Infrastructure { get; set; }

    [Inject]
    private INavService NavService { get; set; }

    private TmLookupFilter _filter = new();

    /// <summary>
    /// The Id -1 entry is the "no class" choice. OnInitialized appends the real classes after it,
    /// so it always stays first.
    /// </summary>
    private readonly List<TmClassAnalog> _classesToShow = new()
    {
        new TmClassAnalog
        {
            Id = -1,
            Name = L.TmLookup_NoTmClass
        }
    };

    private static readonly List<(TmFlags Flags, string Title)> FlagsToShow = new()
    {
        (TmFlags.Unreliable, L.TmTag_Flag_Unreliable),
        (TmFlags.Invalid, L.TmTag_Flag_Invalid),
        (TmFlags.ResChannel, L.TmTag_Flag_ResChannel),
        (TmFlags.Abnormal, L.TmTag_Flag_Abnormal),
        (TmFlags.ManuallyBlocked, L.TmTag_Flag_ManuallyBlocked),
        (TmFlags.ManuallySet, L.TmTag_Flag_ManuallySet),
        (TmFlags.LevelA, L.TmTag_Flag_LevelA),
        (TmFlags.LevelB, L.TmTag_Flag_LevelB),
        (TmFlags.LevelC, L.TmTag_Flag_LevelC),
        (TmFlags.LevelD, L.TmTag_Flag_LevelD),
        (TmFlags.StatusAps, L.TmTag_Flag_HasTeleregulation),
        (TmFlags.Unacked, L.TmTag_Flag_Unacked),
    };

    private TmLookupFilter? _currentFilter;
    private List<TmAnalog>? _analogs;
    private bool _isBusy;

    protected override void OnInitialized()
    {
        SetTitleAndIcon(L.Nav_TmAnalogLookup, PageIcon.TmAnalogLookup);

        _classesToShow.AddRange(Infrastructure.TmAnalogsClasses.Values);

        if (Infrastructure.TmAnalogLookupContext != null)
        {
            // Restores the filter saved by SaveContext when the page was last disposed.
            _filter = Infrastructure.TmAnalogLookupContext.TmLookupFilter;
        }
    }

    private class TimeOptionViewModel
    {
        public string Title { get; init; } = string.Empty;
        /// <summary>
        /// A null Option stands for the "any time" choice, which is the first entry of TimeOptions.
        /// </summary>
        public TmTagFilterTimeOption? Option { get; init; }
    };


    private static readonly List<TimeOptionViewModel> TimeOptions = new()
    {
        new TimeOptionViewModel
        {
            Title = L.TmLookup_TimeOption_Any,
            Option = null
        },
        new TimeOptionViewModel
        {
            Title = L.TmLookup_TimeOption_EarlierThan,
            Option = TmTagFilterTimeOption.IsEarlierThan
        },
        new TimeOptionViewModel
        {
            Title = L.TmLookup_TimeOption_LaterThen,
            Option = TmTagFilterTimeOption.IsLaterThan
        }
    };

    private async Task ApplyFilter()
    {
        // A default filter clears the shown results instead of querying every analog.
        if (_filter.IsDefault)
        {
            _analogs = null;
            _currentFilter = null;
            return;
        }

        // ClassIdList is copied into a new list, so later edits to the class list in _filter do
        // not change the query that UpdateAnalogs reuses.
        _currentFilter = new TmLookupFilter
        {
            S2Status = _filter.S2Status,
            Flags = _filter.Flags,
            ChangeTimeOption = _filter.ChangeTimeOption,
            UpdateTimeOption = _filter.UpdateTimeOption,
            ChangeTimeMinutes = _filter.ChangeTimeMinutes,
            UpdateTimeMinutes = _filter.UpdateTimeMinutes,
            ClassIdList = new List<int>(_filter.ClassIdList)
        };

        await UpdateAnalogs();
    }

    private async Task UpdateAnalogs()
    {
        if (_currentFilter == null)
        {
            return;
        }

        try
        {
            _isBusy = true;

            // Returns the analogs that were sent plus the total number of matches, which can be
            // larger than the list.
            var (analogs, totalAnalogs) = await Api.GetTmAnalogLookup(_currentFilter);
            _analogs = analogs;

            // For example, 500 analogs returned out of 1200 matches gives the limited message with
            // 500 and 1200. A null or empty list gives the not-found message.
            ShowToast(
                _analogs.IsNullOrEmpty()
                    ? L.TmLookup_Message_AnalogsNotFound
                    : totalAnalogs > _analogs.Count
                        ? string.Format(L.TmLookup_Message_AnalogsLoadedLimited, _analogs.Count, totalAnalogs)
                        : string.Format(L.TmLookup_Message_AnalogsLoaded, _analogs.Count));
        }
        catch (Exception)
        {
            // Any failure only shows an error toast, and _analogs keeps its previous contents.
            ShowToastError(L.TmLookup_Message_AnalogsLoadError);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private async Task OpenReport()
    {
        // An empty list still passes; only a missing result set is skipped.
        if (_analogs == null)
        {
            return;
        }

        await NavService.OpenReport(_analogs);
    }

    private void SaveContext()
    {
        Infrastructure.TmAnalogLookupContext = new TmLookupContext
        {
            TmLookupFilter = _filter
        };
    }

    public void Dispose()
    {
        // Saving here lets OnInitialized restore the filter the next time the page opens.
        SaveContext();
    }
}
