/*
 * Razor code-behind for an events archive page with a filter panel, a grid and filter templates.
 * On init it builds the filter config from status classes and user settings, overlays any context
 * saved in Infrastructure, and loads the filter templates. Applying the filter turns the config
 * into a query, fetches events, fills note tag names and reports counts by toast. After each
 * render the grid page size is fitted to the visible height. On dispose the config is saved back
 * as context and the resize subscription is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Events;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Events;

[Authorize]
[Authorize(Policy = "Events")]
[Route("/events-archive")]
public partial class EventsArchivePage : OikPage, IDisposable
{
	[Inject] private IOikHttpApi Api { get; set; }
	[Inject] private INavService NavService { get; set; }
	[Inject] private IInfrastructure Infrastructure { get; set; }
	[Inject] private IEventBus EventBus { get; set; }
	[Inject] private IJsInterop JsInterop { get; set; }

	private TelerikContextMenu<ContextMenuItem> _contextMenu;
	private readonly List<ContextMenuItem> _contextMenuItems = new List<ContextMenuItem>();
	private List<TmEventOrUserAction> _events;
	private List<EventsFilterTemplate> _filterTemplates = new List<EventsFilterTemplate>();

	private bool _isBusy;
	private int _pageSize = 20;
	private bool _isFilterOpen = true;

	private void OpenContextMenu(float menuX, float menuY, IEnumerable<EventsFilterTemplate> templates)
	{
		// Cleared each time so the menu lists only the templates passed now; each item carries its
		// template context as the parameter for OnApplyTemplate.
		_contextMenuItems.Clear();

		foreach (EventsFilterTemplate t in templates)
		{
			_contextMenuItems.Add(ContextMenuItem.Create(OnApplyTemplate, t.TemplateContext, t.Name));
		}
		// The menu opens 16 px right of and below the click point; nothing is shown while the
		// component reference is unset.
		_contextMenu?.ShowAsync(menuX + 16, menuY + 16);
	}

	private void OnApplyTemplate(object parameter)
	{
		if (parameter is not EventsFilterTemplateContext context)
		{
			return;
		}

		SetConfigFromTemplateContext(context);
	}

	private static void HandleContextMenuCommand(ContextMenuItem item)
	{
		// Runs only when both command and parameter are set; for template items this calls
		// OnApplyTemplate with the template context.
		if (item is { CommandWithParameter: not null, Parameter: not null })
		{
			item.CommandWithParameter(item.Parameter);
		}
	}

	private const string GridId = "events-archive-grid";

	private bool _isEquipmentDialogOpen;
	private bool _isEventNotesDialogOpen;
	private TmEventOrUserAction _dialogEvent;

	private EventsFilterConfig _config;
	private TmEventFilter _filter;

	private EventsArchiveGridSettings GridSettings => Infrastructure.GridSettings.EventsArchive;

	protected override async Task OnInitializedAsync()
	{
		SetTitleAndIcon(L.Nav_EventsArchive, PageIcon.EventsArchive);

		EventBus.Subscribe<WindowResizedEvent>(OnWindowResizedEvent);

		_config = new EventsFilterConfig(
			Infrastructure.TmStatusesClasses.Values,
			Infrastructure.UserSettings);

		EventsArchiveContext context = Infrastructure.EventsArchiveContext;
		if (context is not null)
		{
			_config.SetFromContext(context);
		}

		// If loading fails the list stays empty and only an error toast is shown.
		_filterTemplates.Clear();

		try
		{
			_filterTemplates.AddRange(await Api.GetEventsArchiveFilterTemplates());
		}
		catch (Exception)
		{
			ShowToastError(L.EventsArchive_LoadError);
		}
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		decimal rowAvgHeight = await JsInterop.GetGridRowAvgHeight(GridId);
		// A value of -1 means no row height was measured, so the page size is left as is.
		if (rowAvgHeight == -1)
		{
			return;
		}

		// For example, a visible height of 548 and an average row height of 25 give (548 - 48) /
		// 25 = 20 rows.
		int newPageSize = Convert.ToInt32((Infrastructure.GridVisibleHeight - 48) / rowAvgHeight);
		// Re-rendering only on change stops each render from triggering another one.
		if (_pageSize != newPageSize)
		{
			_pageSize = newPageSize;
			StateHasChanged();
		}
	}

	private async Task OpenReportAll()
	{
		if (_events is null)
		{
			return;
		}

		await NavService.OpenReport(_events);
	}

	private void ToggleFilter()
	{
		_isFilterOpen = !_isFilterOpen;
	}

	private async Task ApplyFilter()
	{
		_filter = _config.ToTmEventFilter();

		try
		{
			_isBusy = true;

			(int totalCount, int count, List<TmEventOrUserAction> items) = await Api.GetEventsArchive(_filter);
			foreach (var ev in items)
			{
				if (ev.NoteTagId.HasValue)
				{
					// Events whose tag id is unknown keep their NoteTagName unchanged.
					if (Infrastructure.EventTags.TryGetValue(ev.NoteTagId.Value, out var tag))
					{
						ev.NoteTagName = tag.Name;
					}
				}
			}

			// Assigned before the count checks, so an empty result also replaces the previous
			// rows.
			_events = items;

			if (totalCount == 0)
			{
				ShowToast(L.EventsArchive_EventsNotFound);
				return;
			}

			// When the server returns fewer items than the total, e.g. 200 of 500, the "not all
			// loaded" message is shown.
			if (totalCount == count)
			{
				ShowToast(string.Format(L.EventsArchive_LoadedCount, totalCount));
				return;
			}

			ShowToast(string.Format(L.EventsArchive_LoadedNotAllCount, totalCount, count));
		}
		catch (Exception)
		{
			ShowToastError(L.EventsArchive_LoadError);
		}
		finally
		{
			_isBusy = false;
			// The filter panel closes whether or not the load succeeded.
			CloseFilter();
		}
	}

	private void CloseFilter()
	{
		_isFilterOpen = false;
	}

	private void OnCheckedItemsUpdate(IEnumerable<string> newValue)
	{
		_config.EquipmentList = newValue.ToList();
	}

	private void OpenTemplatesList(MouseEventArgs e)
	{
		OpenContextMenu((float)e.ClientX, (float)e.ClientY, _filterTemplates);
	}

	private void OnRowRenderHandler(GridRowRenderEventArgs args)
	{
		if (args.Item is not TmEventOrUserAction item)
		{
			return;
		}

		args.Class = $"{TmUtil.GetTmImportanceClass(item.Importance)} !bg-opacity-20";
	}


	private void OnWindowResizedEvent(WindowResizedEvent window)
	{
		// Re-rendering runs OnAfterRenderAsync, which refits the page size to the new grid height.
		StateHasChanged();
	}

	private void SaveContext()
	{
		// OnInitializedAsync reads this context back the next time the page opens.
		Infrastructure.EventsArchiveContext = _config.ToContext();
	}

	private void SetConfigFromTemplateContext(EventsFilterTemplateContext context)
	{
		// A template goes through the same SetFromContext path as a restored context.
		_config.SetFromContext(context.ToEventsArchiveContext());
	}


	private void OpenEventNotesDialog(TmEventOrUserAction ev)
	{
		_dialogEvent = ev;
		_isEventNotesDialogOpen = true;
	}

	private void CloseEventNotesDialog()
	{
		_isEventNotesDialogOpen = false;
		_dialogEvent = null;
	}

	public void Dispose()
	{
		// The current filter is saved before the page goes away, so it is restored on the next
		// visit.
		SaveContext();

		EventBus.Unsubscribe<WindowResizedEvent>(OnWindowResizedEvent);
	}
}
