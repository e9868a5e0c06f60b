/*
 * Blazor page for searching status records. The user builds a filter from state, flags, classes
 * and change/update time limits, sends it to the HTTP API, and sees the matches in a table that
 * can also be opened as a report. Controls write straight into the editable `_filter`. ApplyFilter
 * snapshots it into `_currentFilter`, which UpdateStatuses and the Refresh button query with, so
 * edits made afterwards have no effect until Apply is pressed again. OnInitialized restores a
 * filter kept in `Infrastructure`, and Dispose stores `_filter` there again. The render tree is
 * built by hand, with fixed sequence numbers that helpers extend by offsets.
 */
using System.Linq.Expressions;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmLookup;

[Authorize]
[Route("/tm-status-lookup")]
public class TmStatusLookupPage : OikPage, IDisposable
{
  [Inject] private IOikHttpApi Api { get; set; } = null!;
  [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
  [Inject] private INavService NavService { get; set; } = null!;

  /// <summary>
  /// Editable filter that the panel controls change through their callbacks. OnInitialized may
  /// replace it with the saved one, and SaveContext stores it.
  /// </summary>
  private TmLookupFilter _filter = new();

  /// <summary>
  /// Snapshot taken by the last ApplyFilter, or null when nothing is applied or the filter was
  /// default. UpdateStatuses sends only this.
  /// </summary>
  private TmLookupFilter? _currentFilter;
  /// <summary>
  /// Last result from the API. It stays null until a query succeeds and is reset to null by a
  /// default-filter Apply.
  /// </summary>
  private List<TmStatus>? _statuses;

  /// <summary>
  /// True only while UpdateStatuses awaits the API. Any render in that time shows the busy
  /// indicator instead of the surface.
  /// </summary>
  private bool _isBusy;

  /// <summary>
  /// Starts with a pseudo-class with Id -1 so records without a class can be selected.
  /// OnInitialized appends the real classes after it.
  /// </summary>
  private readonly List<TmClassStatus> _classesToShow = [
    new() { Id = -1, Name = LocalizedStrings.TmLookup_NoTmClass },
    ];

  protected override void OnInitialized()
  {
    SetTitleAndIcon(LocalizedStrings.Nav_TmStatusLookup, PageIcon.TmStatusLookup);

    // Runs once per page instance, so the real classes are appended a single time after the -1
    // entry.
    _classesToShow.AddRange(Infrastructure.TmStatusesClasses.Values);

    // A saved context brings back the filter the user left with, whether or not it was applied.
    // Results are not restored, so `_statuses` stays null until Apply.
    if (Infrastructure.TmStatusLookupContext is not null)
    {
      _filter = Infrastructure.TmStatusLookupContext.TmLookupFilter;
    }
  }
  
  /// <summary>
  /// Either drops results for a default filter or takes a snapshot of the current filter and
  /// queries with it.
  /// </summary>
  private async Task ApplyFilter()
  {
    // A default filter sends no request. Clearing `_currentFilter` also makes Refresh a no-op, and
    // BuildResults then shows the prompt.
    if (_filter.IsDefault)
    {
      _statuses = null;
      _currentFilter = null;
      return;
    }

    // Every field but ClassIdList is copied by value. The class list is copied into a new list so
    // later ToggleClass calls on `_filter` cannot change the applied snapshot.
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

    await UpdateStatuses();
  }

  /// <summary>
  /// Shared by Apply and the Refresh button. It fetches the records for `_currentFilter` and
  /// reports the outcome in a toast.
  /// </summary>
  private async Task UpdateStatuses()
  {
    // Refresh pressed before any Apply, or after a default Apply, does nothing.
    if (_currentFilter is null)
    {
      return;
    }

    try
    {
      _isBusy = true;
      (_statuses, var total) = await Api.GetTmStatusLookup(_currentFilter);

      // Three outcomes: none found, a capped result, or a full result. For example, 500 rows with
      // a total of 1200 gives the limited message with 500 and 1200. 500 rows with a total of 500
      // gives the plain loaded message.
      ShowToast(_statuses.IsNullOrEmpty()
      ? LocalizedStrings.TmLookup_Message_StatusesNotFound
      : total > _statuses.Count
       ? string.Format(LocalizedStrings.TmLookup_Message_StatusesLoadedLimited, _statuses.Count, total)
       : string.Format(LocalizedStrings.TmLookup_Message_StatusesLoaded, _statuses.Count));

    }
    catch (Exception)
    {
      // When the call throws, the deconstruction never runs, so `_statuses` keeps its previous
      // rows.
      ShowToastError(LocalizedStrings.TmLookup_Message_StatusesLoadError);
    }
    finally
    {
      // Reset in finally so the surface comes back after both success and failure.
      _isBusy = false;
    }
  }

  /// <summary>
  /// Saves the editable filter, not the applied snapshot, so unapplied edits also survive leaving
  /// the page.
  /// </summary>
  private void SaveContext()
  {
    Infrastructure.TmStatusLookupContext = new TmLookupContext() {TmLookupFilter = _filter};
  }

  private async Task OpenReport()
  {
    // The report button is already disabled for null or empty results. This guard covers a call
    // made while results are null.
    if (_statuses == null)
    {
      return;
    }

    await NavService.OpenReport(_statuses);
  }

  public void Dispose()
  {
    SaveContext();
  }


  /// <summary>
  /// Sequence numbers are literals unique to each code position, and the helpers use their base
  /// plus offsets. The gaps between literals, for example 21 followed by 26, leave room for those
  /// offsets, so new numbers must not overlap them.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // Toolbar content goes into the layout's "toolbar" section and is emitted before the busy
    // check, so the buttons are present during loading too.
    builder.OpenComponent<SectionContent>(0);
    builder.AddComponentParameter(1, "SectionName", "toolbar");
    builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildToolbar);
    builder.CloseComponent();

    // While busy, the filter panel and results are left out entirely.
    if (_isBusy)
    {
      builder.OpenComponent<BusyIndicator>(13);
      builder.CloseComponent();
      return;
    }

    builder.OpenComponent<SurfaceContainer>(14);
    builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildSurface);
    builder.CloseComponent();
  }

  /// <summary>
  /// Refresh re-runs the applied snapshot. Report is disabled while there are no rows.
  /// </summary>
  private void BuildToolbar(RenderTreeBuilder builder)
  {
    builder.OpenComponent<ButtonToolbarIconBelbeno>(3);
    builder.AddComponentParameter(4, "Glyph", BelbenoGlyph.Refresh);
    builder.AddComponentParameter(5, "title", LocalizedStrings.Button_Refresh);
    builder.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateStatuses));
    builder.CloseComponent();

    builder.OpenComponent<ButtonToolbarIconBelbeno>(8);
    builder.AddComponentParameter(9, "Glyph", BelbenoGlyph.OpenReport);
    builder.AddComponentParameter(10, "title", LocalizedStrings.Button_OpenReport);
    builder.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenReport));
    builder.AddComponentParameter(12, "disabled", _statuses.IsNullOrEmpty());
    builder.CloseComponent();
  }

  /// <summary>
  /// Filters go in the sidebar and results in the card.
  /// </summary>
  private void BuildSurface(RenderTreeBuilder builder)
  {
    builder.OpenComponent<SurfaceSidebar>(16);
    builder.AddAttribute(17, "ChildContent", (RenderFragment)BuildFilterPanel);
    builder.CloseComponent();

    builder.OpenComponent<SurfaceCard>(122);
    builder.AddAttribute(123, "ChildContent", (RenderFragment)BuildResults);
    builder.CloseComponent();
  }

  /// <summary>
  /// Four groups of controls plus the Apply and Clear buttons. Changing a control alters only
  /// `_filter`, and nothing is fetched until Apply.
  /// </summary>
  private void BuildFilterPanel(RenderTreeBuilder builder)
  {
    builder.OpenElement(18, "div");

    builder.OpenElement(19, "div");
    builder.AddAttribute(20, "class", "mb-4 space-y-1");
    AddHeadline(builder, 21, LocalizedStrings.TmLookup_FilterTitle_State);
    builder.OpenElement(26, "div");
    AddDropDownList(builder, 27, S2StatusToShow, "Status", "Title",
                    _filter.S2Status,
                    EventCallback.Factory.Create<int?>(this, (int? value) => _filter.S2Status = value),
                    () => _filter.S2Status);
    builder.CloseElement();
    builder.CloseElement();

    builder.OpenElement(36, "div");
    builder.AddAttribute(37, "class", "mb-8 space-y-1");
    AddHeadline(builder, 38, LocalizedStrings.TmLookup_FilterTitle_Flags);
    // A box is checked when its bit is set in `_filter.Flags`. Loop items share sequence numbers
    // 42–47 and have no keys, so they are diffed by position.
    foreach (var (flag, title) in FlagsToShow)
    {
      builder.OpenElement(42, "div");
      builder.OpenComponent<CheckboxWithLabel>(43);
      builder.AddComponentParameter(44, "checked", (_filter.Flags & flag) != 0);
      builder.AddComponentParameter(45, "OnChange", new Action<ChangeEventArgs>(_ => _filter.ToggleFlag(flag)));
      builder.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, title)));
      builder.CloseComponent();
      builder.CloseElement();
    }
    builder.CloseElement();

    builder.OpenElement(49, "div");
    builder.AddAttribute(50, "class", "mb-8 space-y-1");
    AddHeadline(builder, 51, LocalizedStrings.TmLookup_FilterTitle_Classes);
    // Includes the -1 "no class" entry, whose Id is toggled in ClassIdList like any other.
    foreach (var tmClass in _classesToShow)
    {
      builder.OpenElement(55, "div");
      builder.OpenComponent<CheckboxWithLabel>(56);
      builder.AddComponentParameter(57, "checked", _filter.ClassIdList.Contains(tmClass.Id));
      builder.AddComponentParameter(58, "OnChange", new Action<ChangeEventArgs>(_ => _filter.ToggleClass(tmClass.Id)));
      builder.AddAttribute(59, "ChildContent", (RenderFragment)(content => content.AddContent(60, tmClass.Name)));
      builder.CloseComponent();
      builder.CloseElement();
    }
    builder.CloseElement();

    builder.OpenElement(62, "div");
    builder.AddAttribute(63, "class", "mb-8");
    AddHeadline(builder, 64, LocalizedStrings.TmLookup_FilterTitle_ValueChangeTime);
    builder.OpenElement(69, "div");
    builder.AddAttribute(70, "class", "mb-4 space-y-4");
    builder.OpenElement(71, "div");
    AddDropDownList(builder, 72, TimeOptions, "Option", "Title",
                    _filter.ChangeTimeOption,
                    EventCallback.Factory.Create<TmTagFilterTimeOption?>(this, (TmTagFilterTimeOption? value) => _filter.ChangeTimeOption = value),
                    () => _filter.ChangeTimeOption);
    builder.CloseElement();
    // The minutes box appears only for a concrete option. A null option means "any". The stored
    // minutes are kept while the box is hidden.
    if (_filter.ChangeTimeOption.HasValue)
    {
      builder.OpenElement(80, "div");
      AddMinutesTextBox(builder, 81,
                        _filter.ChangeTimeMinutes,
                        EventCallback.Factory.Create<int>(this, (int value) => _filter.ChangeTimeMinutes = value),
                        () => _filter.ChangeTimeMinutes);
      builder.CloseElement();
    }
    builder.CloseElement();

    // Uses sequences 87–90 and stays inside the div opened at 62, which closes at 258.
    AddHeadline(builder, 87, LocalizedStrings.TmLookup_FilterTitle_OriginalTime);
    builder.OpenElement(92, "div");
    builder.AddAttribute(93, "class", "space-y-4");
    builder.OpenElement(94, "div");
    AddDropDownList(builder, 95, TimeOptions, "Option", "Title",
                    _filter.UpdateTimeOption,
                    EventCallback.Factory.Create<TmTagFilterTimeOption?>(this, (TmTagFilterTimeOption? value) => _filter.UpdateTimeOption = value),
                    () => _filter.UpdateTimeOption);
    builder.CloseElement();
    if (_filter.UpdateTimeOption.HasValue)
    {
      builder.OpenElement(103, "div");
      AddMinutesTextBox(builder, 104,
                        _filter.UpdateTimeMinutes,
                        EventCallback.Factory.Create<int>(this, (int value) => _filter.UpdateTimeMinutes = value),
                        () => _filter.UpdateTimeMinutes);
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();

    builder.OpenElement(110, "div");
    builder.AddAttribute(111, "class", "flex flex-wrap space-x-4");
    builder.OpenComponent<ButtonPrimary>(112);
    builder.AddComponentParameter(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilter));
    builder.AddAttribute(114, "ChildContent", (RenderFragment)(content => content.AddContent(115, LocalizedStrings.Button_ApplyStatusesFilter)));
    builder.CloseComponent();
    builder.OpenComponent<ButtonOutline>(117);
    // Bound to ClearFilter on the filter instance current at this render. It leaves `_statuses`
    // and `_currentFilter` untouched, so shown results remain until the next Apply.
    builder.AddComponentParameter(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(_filter.ClearFilter)));
    builder.AddAttribute(119, "ChildContent", (RenderFragment)(content => content.AddContent(120, LocalizedStrings.Button_ClearFilter)));
    builder.CloseComponent();
    builder.CloseElement();

    builder.CloseElement();
  }

  /// <summary>
  /// The prompt appears only when the filter is default and there are no rows. A filter edited but
  /// not yet applied shows the table even while `_statuses` is null.
  /// </summary>
  private void BuildResults(RenderTreeBuilder builder)
  {
    builder.OpenElement(124, "div");
    if (_filter.IsDefault && _statuses.IsNullOrEmpty())
    {
      builder.OpenElement(125, "div");
      builder.AddAttribute(126, "class", "justify-center");
      builder.AddContent(127, LocalizedStrings.TmLookup_SelectAtleastOneFilter_Statuses);
      builder.CloseElement();
    }
    else
    {
      builder.OpenComponent<TableTmStatuses>(128);
      builder.AddComponentParameter(129, "Statuses", _statuses);
      builder.CloseComponent();
    }
    builder.CloseElement();
  }

  /// <summary>
  /// Uses sequence through sequence+3, so callers must leave that gap.
  /// </summary>
  private static void AddHeadline(RenderTreeBuilder builder, int sequence, string text)
  {
    builder.OpenComponent<Headline>(sequence);
    builder.AddComponentParameter(sequence + 1, "class", "mb-1");
    builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 3, text)));
    builder.CloseComponent();
  }

  /// <summary>
  /// Uses sequence through sequence+7. Value, ValueChanged and ValueExpression together do by hand
  /// what two-way binding does. The field arguments name the TItem properties the list reads for
  /// value and label.
  /// </summary>
  private static void AddDropDownList<TItem, TValue>(RenderTreeBuilder builder,
                                                     int sequence,
                                                     List<TItem> data,
                                                     string valueField,
                                                     string textField,
                                                     TValue value,
                                                     EventCallback<TValue> valueChanged,
                                                     Expression<Func<TValue>> valueExpression)
  {
    builder.OpenComponent<TelerikDropDownList<TItem, TValue>>(sequence);
    builder.AddComponentParameter(sequence + 1, "Data", data);
    builder.AddComponentParameter(sequence + 2, "ValueField", valueField);
    builder.AddComponentParameter(sequence + 3, "TextField", textField);
    builder.AddComponentParameter(sequence + 4, "Filterable", false);
    builder.AddComponentParameter(sequence + 5, "Value", value);
    builder.AddComponentParameter(sequence + 6, "ValueChanged", valueChanged);
    builder.AddComponentParameter(sequence + 7, "ValueExpression", valueExpression);
    builder.CloseComponent();
  }

  /// <summary>
  /// Uses sequence through sequence+4. The display format is taken from a localized string.
  /// </summary>
  private static void AddMinutesTextBox(RenderTreeBuilder builder,
                                        int sequence,
                                        int value,
                                        EventCallback<int> valueChanged,
                                        Expression<Func<int>> valueExpression)
  {
    builder.OpenComponent<TelerikNumericTextBox<int>>(sequence);
    builder.AddComponentParameter(sequence + 1, "Format", LocalizedStrings.TmLookup_NumericTimeFormat);
    builder.AddComponentParameter(sequence + 2, "Value", value);
    builder.AddComponentParameter(sequence + 3, "ValueChanged", valueChanged);
    builder.AddComponentParameter(sequence + 4, "ValueExpression", valueExpression);
    builder.CloseComponent();
  }


  /// <summary>
  /// Row type for the time drop-downs. A null Option is the "any" choice that hides the minutes
  /// box.
  /// </summary>
  private class TimeOptionViewModel
  {
    public TmTagFilterTimeOption? Option { get; init; }
    public string Title { get; init; } = string.Empty;
  }

  /// <summary>
  /// Shared by both time filters. Its null first entry matches an unset option on the filter.
  /// </summary>
  private static readonly List<TimeOptionViewModel> TimeOptions =
  [
    new() { Option = null, Title = LocalizedStrings.TmLookup_TimeOption_Any },
    new() { Option = TmTagFilterTimeOption.IsEarlierThan, Title = LocalizedStrings.TmLookup_TimeOption_EarlierThan },
    new() { Option = TmTagFilterTimeOption.IsLaterThan, Title = LocalizedStrings.TmLookup_TimeOption_LaterThen },
  ];



  /// <summary>
  /// Row type for the state drop-down. A null Status means no state condition.
  /// </summary>
  private class S2StatusViewModel
  {
    public int? Status { get; init; }
    public string Title { get; init; } = string.Empty;
  }

  /// <summary>
  /// Enum members are cast to int because the filter holds the state as `int?`.
  /// </summary>
  private static readonly List<S2StatusViewModel> S2StatusToShow =
  [
    new() { Status = null, Title = LocalizedStrings.TmLookup_S2Status_Any },
    new() { Status = (int) TmStatus.StatusS2.Off, Title = LocalizedStrings.TmLookup_S2Status_Off },
    new() { Status = (int) TmStatus.StatusS2.IsOn, Title = LocalizedStrings.TmLookup_S2Status_On },
    new() { Status = (int) TmStatus.StatusS2.Break, Title = LocalizedStrings.TmLookup_S2Status_Break },
    new() { Status = (int) TmStatus.StatusS2.Malfunction, Title = LocalizedStrings.TmLookup_S2Status_Malfunction },
  ];


  /// <summary>
  /// Each entry pairs a flag bit with its label. List order is display order. Each bit is tested
  /// with a bitwise AND against `_filter.Flags`.
  /// </summary>
  private static readonly List<(TmFlags, string)> FlagsToShow =
  [
    (TmFlags.Unreliable, LocalizedStrings.TmTag_Flag_Unreliable),
    (TmFlags.Invalid, LocalizedStrings.TmTag_Flag_Invalid),
    (TmFlags.ResChannel, LocalizedStrings.TmTag_Flag_ResChannel),
    (TmFlags.Abnormal, LocalizedStrings.TmTag_Flag_Abnormal),
    (TmFlags.ManuallyBlocked, LocalizedStrings.TmTag_Flag_ManuallyBlocked),
    (TmFlags.ManuallySet, LocalizedStrings.TmTag_Flag_ManuallySet),
    (TmFlags.StatusAps, LocalizedStrings.TmTag_Flag_StatusAps),
    (TmFlags.TmCtrlPresent, LocalizedStrings.TmTag_Flag_TmCtrlPresent),
    (TmFlags.Unacked, LocalizedStrings.TmTag_Flag_Unacked),
  ];
}
