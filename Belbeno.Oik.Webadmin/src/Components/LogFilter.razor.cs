/*
 * Renders a log toolbar with a load button, a page-size selector, a date range picker and any
 * content the parent passes in. The choices live in private fields, seeded once from FilterData in
 * OnInitialized. They are copied back into that shared FilterData object only when the load button
 * runs GetLog, which then raises OnRefreshClicked so the parent can reload.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Components;

public class LogFilter : ComponentBase
{
  // Minimum date filter
  private readonly DateTime _minDate = new(1990, 1, 1, 0, 0, 0);

  // Maximum date filter:
  private readonly DateTime _maxDate = new(2100, 12, 31, 0, 0, 0);

  // The data list of the component's 'page size'
  private List<TextValueItem<string>> _maxRecordsList = [
      new TextValueItem<string> { Value = "200" },
      new TextValueItem<string> { Value = "500" },
      new TextValueItem<string> { Value = "1000" },
      new TextValueItem<string> { Value = "2000" },
      new TextValueItem<string> { Value = L.LogFilter__Selector_AllRecords },
    ];

  /// <summary>
  /// Holds either a number from the list or the all-records label text, which GetLog turns into 0.
  /// </summary>
  private string? _sMaxRecords;
  private DateTime? _startDate;
  private DateTime? _endDate;

  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    __builder.OpenComponent<Toolbar>(0);
    __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
    {
      // Load-Get button
      __builder2.OpenComponent<ButtonAnimatedIcon>(2);
      __builder2.AddComponentParameter(3, "class", "mr-1");
      __builder2.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetLog));
      __builder2.AddComponentParameter(5, "Icon", BelbenoSvgIcons.Load);
      __builder2.AddAttribute(6, "ChildContent", (RenderFragment)(__builder3 =>
      {
        __builder3.OpenElement(7, "span");
        __builder3.AddContent(8, L.LogFilter__Button_Load);
        __builder3.CloseElement();
      }));
      __builder2.CloseComponent();
      __builder2.AddMarkupContent(9, "\n\n    ");

      // Max record count selector
      __builder2.OpenComponent<ToolbarInputSelector>(10);
      __builder2.AddComponentParameter(11, "class", "mr-1 w-[190px]");
      __builder2.AddComponentParameter(12, "Label", L.LogFilter__Label_MaxRecords);
      __builder2.AddComponentParameter(13, "Data", _maxRecordsList);
      __builder2.AddComponentParameter(14, "Value", _sMaxRecords);
      // The selector only updates the local field; FilterData is not touched until the load button
      // is pressed.
      __builder2.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _sMaxRecords = value));
      __builder2.CloseComponent();
      __builder2.AddMarkupContent(16, "\n\n    ");

      // Date time selector
      __builder2.OpenComponent<ToolbarDatepicker>(17);
      __builder2.AddComponentParameter(18, "StartDate", _startDate);
      __builder2.AddComponentParameter(19, "EndDate", _endDate);
      __builder2.AddComponentParameter(20, "StartDateChanged", EventCallback.Factory.Create<DateTime?>(this, StartChanged));
      __builder2.AddComponentParameter(21, "EndDateChanged", EventCallback.Factory.Create<DateTime?>(this, EndChanged));
      __builder2.CloseComponent();
      __builder2.AddMarkupContent(22, "\n\n    ");

      // Other button or components from the parent component.
      __builder2.OpenElement(23, "div");
      // empty:hidden hides this wrapper when the parent supplies no ChildContent.
      __builder2.AddAttribute(24, "class", "pl-1 empty:hidden");
      __builder2.AddContent(25, ChildContent);
      __builder2.CloseElement();
    }));
    __builder.CloseComponent();
  }

  [Parameter]
  public LogFilterData? FilterData { get; set; }

  /// <summary>
  /// The filterData has changed and wants to draw a new data
  /// </summary>
  [Parameter]
  public EventCallback OnRefreshClicked { get; set; }

  [Parameter] public RenderFragment? ChildContent { get; set; }

  protected override void OnInitialized()
  {
    // Without FilterData the selectors start empty, and GetLog later stores nothing.
    if (FilterData is null)
      return;

    // A limit of 0 or less selects the all-records entry, mirroring GetLog, which maps that label
    // back to 0; MaxRecords 500 selects "500".
    _sMaxRecords = FilterData.MaxRecords > 0
      ? FilterData.MaxRecords.ToString()
      : L.LogFilter__Selector_AllRecords;

    _startDate = FilterData.StartTime;
    _endDate = FilterData.EndTime;
  }

  private DateTime ViewDate { get; set; } = DateTime.Now;

  /// <summary>
  /// Writes the toolbar choices into the parent's FilterData object in place, then notifies the
  /// parent; the callback is raised even when FilterData is null.
  /// </summary>
  private async void GetLog()
  {
    if (FilterData is not null)
    {
      // TryParse yields 0 for the all-records label or a null selection, so that choice sends
      // MaxRecords 0; "1000" gives 1000.
      _ = int.TryParse(_sMaxRecords, out int aMaxRecords);

      FilterData.MaxRecords = aMaxRecords;
      FilterData.StartTime = _startDate;
      FilterData.EndTime = _endDate;
    }

    // Tell to the subscriber about the new data change.
    await OnRefreshClicked.InvokeAsync().ConfigureAwait(false);
  }

  private void StartChanged(DateTime? newStart)
  {
    _startDate = newStart;
    // ViewDate follows the new start, falling back to the current time when the start is cleared.
    ViewDate = newStart ?? DateTime.Now;
  }

  private void EndChanged(DateTime? newEnd)
  {
    if (newEnd.HasValue)
    {
      DateTime val = newEnd.Value;
      // When the picked value equals its StartOfDay(), the end is moved to one tick before the
      // same time on the next day, so 00:00 becomes 23:59:59.9999999 of that day and the whole day
      // is covered; other times are kept as given.
      _endDate = val == val.StartOfDay() ? val.AddDays(1).AddTicks(-1) : newEnd;
    }
    else
    {
      _endDate = newEnd;
    }
  }
}
