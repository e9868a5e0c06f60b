/*
 * Shows a popup where the user picks a start time, an end time and a step in seconds, then presses
 * a button that runs GetRetroPoints. OnParametersSet looks up the connection for PipeName.
 * GetRetroPoints uses that connection to fetch status or analog retro records, chosen by the
 * runtime type of TmTag, and stores them in a list field. The next render passes that list to the
 * matching table component, while _isDataLoading drives the Loader in between.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class TmsMonitorRetro : OikComponent
{
	[Parameter]
	public string PipeName { get; set; } = string.Empty;

	private ITmsConnection? _tmsConn;

	[Parameter]
	public TmTag? TmTag { get; set; }

	[Parameter, EditorRequired]
	public bool Visible { get; set; }

	[Parameter]
	public EventCallback<bool> VisibleChanged { get; set; }

	/// <summary>
	/// Defaults to midnight of the day the instance is created. The end bound defaults to the
	/// moment of creation and does not advance, so it stays fixed until the user edits it.
	/// </summary>
	private DateTime? _startTime = DateTime.Today;
	private DateTime? _endTime = DateTime.Now;
	/// <summary>
	/// Clearing the input makes this null; the status query then sends 0, and the analog filter
	/// gets null.
	/// </summary>
	private int? _stepSeconds = 60;
	/// <summary>
	/// True only while GetRetroPoints is awaiting the API; it makes the Loader visible.
	/// </summary>
	private bool _isDataLoading;
	private IEnumerable<ITmAnalogRetro> _analogRetros = Enumerable.Empty<ITmAnalogRetro>();
	private IEnumerable<TmStatusRetro> _statusRetros = Enumerable.Empty<TmStatusRetro>();

	private string SelectedTimespan
	{
		get
		{
			return $"{_startTime:dd.MM.yyyy HH:mm:ss} - {_endTime:dd.MM.yyyy HH:mm:ss}";
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// With no tag, nothing renders at all, not even the popup, so Visible has no effect until
		// TmTag is set.
		if (TmTag is null) return;

		builder.OpenComponent<PopupWindow>(0);
		builder.AddComponentParameter(1, "Visible", Visible);
		builder.AddComponentParameter(2, "CloseOnOverlayClick", true);
		builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, VisibleChanged));
		builder.AddComponentParameter(4, "Title", string.Format(L.TmsMonitorRetro__Title, TmTag.Name));
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
		{
			content.OpenComponent<Loader>(6);
			content.AddComponentParameter(7, "Visible", _isDataLoading);
			content.CloseComponent();

			content.OpenElement(8, "div");
			content.AddAttribute(9, "class", "flex text-text-color mb-[14px]");

			content.OpenElement(10, "div");
			content.AddAttribute(11, "class", "mr-4");
			content.OpenElement(12, "span");
			content.AddAttribute(13, "class", "text-xs mb-1.5");
			content.AddContent(14, L.TmsMonitorRetro__Interval);
			content.CloseElement();
			content.OpenComponent<DateTimeSpanPicker>(15);
			content.AddComponentParameter(16, "StartDate", _startTime);
			content.AddComponentParameter(17, "StartDateChanged",
				EventCallback.Factory.Create<DateTime?>(this, value => _startTime = value));
			content.AddComponentParameter(18, "EndDate", _endTime);
			content.AddComponentParameter(19, "EndDateChanged",
				EventCallback.Factory.Create<DateTime?>(this, value => _endTime = value));
			content.CloseComponent();
			content.CloseElement();

			content.OpenElement(20, "div");
			content.AddAttribute(21, "class", "mr-4");
			content.OpenElement(22, "span");
			content.AddAttribute(23, "class", "text-xs mb-1.5");
			content.AddContent(24, L.TmsMonitorRetro__Step);
			content.CloseElement();
			content.OpenComponent<PropertyGridNumericInput<int?>>(25);
			content.AddComponentParameter(26, "Units", L.Units__ShortSeconds);
			content.AddAttribute(27, "class", "w-[246px]");
			content.AddComponentParameter(28, "Value", _stepSeconds);
			content.AddComponentParameter(29, "ValueChanged",
				EventCallback.Factory.Create<int?>(this, value => _stepSeconds = value));
			content.CloseComponent();
			content.CloseElement();

			content.OpenComponent<ButtonPrimary>(30);
			content.AddAttribute(31, "class", "w-[140px] self-end");
			// Because the callback targets this component, Blazor re-renders when the handler
			// first yields, which shows the Loader, and again when the task completes, which shows
			// the new rows.
			content.AddComponentParameter(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetRetroPoints));
			content.AddAttribute(33, "ChildContent", (RenderFragment)(button =>
			{
				button.AddContent(34, L.Button__Request);
			}));
			content.CloseComponent();

			content.CloseElement();

			content.OpenElement(35, "div");
			content.AddAttribute(36, "class", "max-w-[850px]");
			// Only TmStatus and TmAnalog get a table; any other tag type leaves this div empty.
			switch (TmTag)
			{
				case TmStatus status:
					content.OpenComponent<TmsMonitorRetroStatusTable>(37);
					content.AddComponentParameter(38, "TmStatus", status);
					content.AddComponentParameter(39, "TmStatusRetros", _statusRetros);
					content.CloseComponent();
					break;
				case TmAnalog analog:
					content.OpenComponent<TmsMonitorRetroAnalogTable>(40);
					content.AddComponentParameter(41, "TmAnalog", analog);
					content.AddComponentParameter(42, "TmAnalogRetros", _analogRetros);
					content.CloseComponent();
					break;
			}
			content.CloseElement();
		}));
		builder.CloseComponent();
	}

	protected override void OnParametersSet()
	{
		// Resolved again on each parameter update, so a changed PipeName affects the next request.
		_tmsConn = OikConn.GetTmsConnection(PipeName);
	}

	private async Task GetRetroPoints()
	{
		// A missing connection or a cleared bound makes the button do nothing, with no loader and
		// no message.
		if (_tmsConn is null || _startTime is null || _endTime is null) return;
		_isDataLoading = true;

		switch (TmTag)
		{
			case TmStatus status:
				var response = await _tmsConn.TmsApi.GetStatusRetroEx(status,
					new TmStatusRetroFilter(_startTime.Value, _endTime.Value, _stepSeconds ?? 0));
				_statusRetros = response.ToList();
				break;
			case TmAnalog analog:
				var responseAnalog = await _tmsConn.TmsApi.GetAnalogRetroEx(analog, 
					new TmAnalogRetroFilter(_startTime.Value, _endTime.Value, _stepSeconds));
				_analogRetros = responseAnalog.ToList();
				break;
		}

		// Reset after either branch, so the render that follows the completed handler hides the
		// Loader and shows the replaced list.
		_isDataLoading = false;
	}
}
