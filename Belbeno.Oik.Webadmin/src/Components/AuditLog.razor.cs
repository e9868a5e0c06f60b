/*
 * Shows either the administrator or the security audit log in a sortable, resizable Telerik grid
 * below a LogFilter, and keeps each user's grid layout separately for each log type.
 * OnInitializedAsync and the filter's refresh callback both run GetLog, which queries the CFS API
 * with the shared filter data and sets _log to null while loading and then to the result.
 * OnParametersSetAsync finds or creates the saved SecurityLogContext for the log type.
 * OnAfterRenderAsync then applies its stored grid state once the grid reference exists, and
 * OnGridStateChanged writes later grid changes back and saves them.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components;

public class AuditLog : OikPage
{
	[Inject]
    public IUserContext UserContext { get; set; }

    [Parameter]
    public AuditTypes LogType { get; set; }

    /// <summary>Which log the component reads.</summary>
    public enum AuditTypes
    {
        Admin = 0,
        Security = 1,
    }

	/// <summary>
	/// The sequence numbers are fixed literals, one for each source position, and Blazor's diff
	/// matches frames by them. The grid is rendered even while _log is null, so its reference is
	/// captured on the first render.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (_log == null)
		{
			builder.OpenComponent<Loader>(0);
			builder.CloseComponent();
		}

		builder.OpenComponent<LogFilter>(1);
		builder.AddAttribute(2, "FilterData", _filterData);
		// Refresh reruns GetLog with whatever _filterData holds at that moment. The callback
		// re-renders this component, so the loader shows while the request is pending and the grid
		// shows once it completes.
		builder.AddAttribute(3, "OnRefreshClicked", EventCallback.Factory.Create(this, GetLog));
		builder.CloseComponent();

		builder.AddMarkupContent(4, "\n\n");
		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "overflow-y-auto");

		builder.OpenComponent<TelerikGrid<SLogRecord>>(7);
		builder.AddAttribute(8, "Data", _log);
		builder.AddAttribute(9, "FilterMode", GridFilterMode.FilterMenu);
		builder.AddAttribute(10, "Sortable", true);
		builder.AddAttribute(11, "Resizable", true);
		// The event arguments are ignored because OnGridStateChanged reads the state back from the
		// grid itself.
		builder.AddAttribute(12, "OnStateChanged",
			EventCallback.Factory.Create<GridStateEventArgs<SLogRecord>>(this, _ => OnGridStateChanged()));
		builder.AddAttribute(13, "Height", "100%");
		builder.AddAttribute(14, "Size", "sm");
		builder.AddAttribute(15, "GridColumns", (RenderFragment)((builder2) =>
		{
			builder2.OpenComponent<GridColumn>(16);
			// Field names must match SLogRecord property names because the grid sorts and filters
			// by them. This column filters on the raw DateTime value, while its template displays
			// DateTimeLocalString.
			builder2.AddAttribute(17, "Field", "DateTime");
			builder2.AddAttribute(18, "Title", L.Journals__Column_DateTime);
			builder2.AddAttribute(19, "Width", "180px");
			builder2.AddAttribute(20, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((context) => (builder3) =>
			{
				builder3.OpenComponent<CustomColumnGenericFilter<DateTime>>(21);
				builder3.AddAttribute(22, "Context", context);
				builder3.AddAttribute(23, "ColumnName", "DateTime");
				builder3.CloseComponent();
			}));
			builder2.AddAttribute(24, "Template", (RenderFragment<object>)((context) => (builder3) =>
			{
				builder3.OpenElement(25, "span");
				builder3.AddContent(26, (context as SLogRecord)?.DateTimeLocalString);
				builder3.CloseElement();
			}));
			builder2.CloseComponent();

			builder2.AddMarkupContent(27, "\n\n      ");
			builder2.OpenComponent<GridColumn>(28);
			builder2.AddAttribute(29, "Field", "InformationType");
			builder2.AddAttribute(30, "Title", L.Journals__Column_Type);
			builder2.AddAttribute(31, "Width", "100px");
			builder2.AddAttribute(32, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((context) => (builder3) =>
			{
				builder3.OpenComponent<CustomColumnGenericFilter<string>>(33);
				builder3.AddAttribute(34, "Context", context);
				builder3.AddAttribute(35, "ColumnName", "InformationType");
				builder3.CloseComponent();
			}));
			builder2.CloseComponent();

			builder2.AddMarkupContent(36, "\n\n      ");
			builder2.OpenComponent<GridColumn>(37);
			builder2.AddAttribute(38, "Field", "Source");
			builder2.AddAttribute(39, "Title", L.Journals__Column_Source);
			builder2.AddAttribute(40, "Width", "130px");
			builder2.AddAttribute(41, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((context) => (builder3) =>
			{
				builder3.OpenComponent<CustomColumnGenericFilter<string>>(42);
				builder3.AddAttribute(43, "Context", context);
				builder3.AddAttribute(44, "ColumnName", "Source");
				builder3.CloseComponent();
			}));
			builder2.CloseComponent();

			builder2.AddMarkupContent(45, "\n\n      ");
			builder2.OpenComponent<GridColumn>(46);
			builder2.AddAttribute(47, "Field", "User");
			builder2.AddAttribute(48, "Title", L.Journals__Column_User);
			builder2.AddAttribute(49, "Width", "130px");
			builder2.AddAttribute(50, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((context) => (builder3) =>
			{
				builder3.OpenComponent<CustomColumnGenericFilter<string>>(51);
				builder3.AddAttribute(52, "Context", context);
				builder3.AddAttribute(53, "ColumnName", "User");
				builder3.CloseComponent();
			}));
			builder2.CloseComponent();

			builder2.AddMarkupContent(54, "\n\n      ");
			builder2.OpenComponent<GridColumn>(55);
			builder2.AddAttribute(56, "Field", "Body");
			builder2.AddAttribute(57, "Title", L.Journals__Column_Message);
			builder2.AddAttribute(58, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((context) => (builder3) =>
			{
				builder3.OpenComponent<CustomColumnGenericFilter<string>>(59);
				builder3.AddAttribute(60, "Context", context);
				builder3.AddAttribute(61, "ColumnName", "Body");
				builder3.CloseComponent();
			}));
			builder2.CloseComponent();
		}));
		// Until this capture runs, _grid is null, and OnAfterRenderAsync and OnGridStateChanged do
		// nothing.
		builder.AddComponentReferenceCapture(62, (grid) => _grid = (TelerikGrid<SLogRecord>)grid);
		builder.CloseComponent();

		builder.CloseElement();
	}

	protected async override Task OnInitializedAsync()
	{
		await GetLog();
	}

	protected override async Task OnParametersSetAsync()
	{
        // The enum name is the context key, so LogType Security gives "Security" and the two logs
        // keep separate saved layouts.
        var key = $"{LogType}";

        SecurityLogContext currentContext;
        // A context found under the key is reused. Otherwise a new one is registered under that
        // key, and that same object is what OnGridStateChanged later updates before calling
        // SaveContext.
        var gotContext = UserContext.SecurityLogsContext.TryGetValue(key, out currentContext);

        // _currentContext is assigned synchronously in both branches, so the flag is already
        // accurate when OnAfterRenderAsync checks it.
        _contextLoaded = true;

        if (gotContext)
        {
            _currentContext = currentContext;
        }
        else
        {
            _currentContext = new SecurityLogContext();
            await UserContext.SetNamedContext(key, _currentContext);
        }
    }

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
        // The saved state is applied only once, on the first render after the context is loaded;
        // applying it on every render would undo the changes the user has just made.
        if (!_gridStateApplied && _contextLoaded && _grid != null)
        {
            _gridStateApplied = true;
            // A freshly created context has no GridState, so the grid keeps its default layout.
            if (_currentContext.GridState != null)
                await _grid.SetStateAsync(_currentContext.GridState);
        }
    }

	private async Task GetLog()
	{
        // Clearing _log first makes BuildRenderTree show the Loader while the request runs.
        _log = null;

        try
        {
            // LogType 0 is Admin, and any other value reads the security log. Both requests use
            // Backward direction, at most _filterData.MaxRecords rows (200 by default), and the
            // StartTime and EndTime bounds.
            if (LogType == 0)
            {
                _log = await OikConn.CfsApi.GetAdministratorLog(
                    _filterData.MaxRecords, SLogReadDirection.Backward, int.MaxValue, _filterData.StartTime, _filterData.EndTime);
            }
            else
            {
				_log = await OikConn.CfsApi.GetSecurityLog(
					_filterData.MaxRecords, SLogReadDirection.Backward, int.MaxValue, _filterData.StartTime, _filterData.EndTime);
			}
		}
        catch
        {
            // Any exception leaves an empty array rather than null, so the grid shows no rows
            // instead of loading, and an error toast appears.
            _log = Array.Empty<SLogRecord>();
            PopupService.ShowToastError(L.Dialog__Error_LoadFailed);
        }
    }

    /// <summary>
    /// Copies the grid's current state into _currentContext and persists the user context.
    /// </summary>
    private async Task OnGridStateChanged()
    {
		if (_grid != null)
		{
			_currentContext.GridState = _grid.GetState();
			await UserContext.SaveContext();
		}
	}

	/// <summary>
	/// Null means loading; otherwise this is the grid's Data.
	/// </summary>
	private IReadOnlyCollection<SLogRecord> _log;

	private TelerikGrid<SLogRecord> _grid;

	private bool _contextLoaded;

	private bool _gridStateApplied;

	/// <summary>
	/// The same instance is passed to LogFilter as FilterData and read by GetLog, so its values at
	/// refresh time decide the query.
	/// </summary>
	private LogFilterData _filterData = new LogFilterData
	{
		MaxRecords = 200,
        StartTime = null,
        EndTime = null
	};

	/// <summary>
	/// Starts as a placeholder and is replaced in OnParametersSetAsync.
	/// </summary>
	private SecurityLogContext _currentContext = new();
}
