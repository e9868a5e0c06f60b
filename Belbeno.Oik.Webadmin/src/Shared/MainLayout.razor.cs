/*
 * Layout that wires app-wide events to the page: on initialization it subscribes to toast and
 * title events on the event bus and may redirect the user by role. After the first render it
 * forwards browser window resizes onto the bus as WindowResizedEvent. Toasts are routed to a
 * notification element with a theme colour chosen by type. Disposing removes both bus
 * subscriptions.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Shared;

public partial class MainLayout : OikLayout
{
	private string _title = string.Empty;
	private TelerikNotification? _notificationElement;

	[CascadingParameter]
	public DialogFactory Dialogs { get; set; } = null!;

	[Inject]
	private AuthenticationStateProvider _asp { get; set; } = null!;

	[Inject]
	public IOikConnection OikConn { get; set; } = null!;

	[Inject]
	public IEventBus EventBus { get; set; } = null!;

	[Inject]
	public BlazorPro.BlazorSize.ResizeListener Listener { get; set; } = null!;

	[Inject]
	public NavigationManager NavManager { get; set; } = null!;

	public OikAuthenticationService AuthService { get; set; } = null!;

	protected override void OnInitialized()
	{
		// A direct cast, so an injected provider of any other type throws InvalidCastException
		// here.
		AuthService = (OikAuthenticationService)_asp;
		// Subscribing before the role checks keeps toasts and titles working even when the method
		// returns early.
		EventBus.Subscribe<ToastEvent>(ShowToast);
		EventBus.Subscribe<SetTitleEvent>(SetTitle);
		if (AuthService?.AuthenticationState is null)
		{
			return;
		}

		// DirectoryAccess or Trace users stay where they are; otherwise ReadConfig is checked
		// first, so a user with both ReadConfig and EditSecurity lands on settings.
		if (AuthService.AuthenticationState.User.IsInRole("DirectoryAccess") ||
		    AuthService.AuthenticationState.User.IsInRole("Trace"))
		{
			return;
		}

		if (AuthService.AuthenticationState.User.IsInRole("ReadConfig"))
		{
			// Go to settings page
			NavManager.NavigateTo("settings");
		}
		else if (AuthService.AuthenticationState.User.IsInRole("EditSecurity"))
		{
			// Go to security page
			NavManager.NavigateTo("security");
		}
	}

	protected override void OnAfterRender(bool firstRender)
	{
		if (firstRender)
		{
			// Only on the first render, so later re-renders do not attach the handler again.
			Listener.OnResized += OnWindowResized;
		}
	}

	private async Task ShowToast(ToastEvent e)
	{
		// Any unlisted type falls back to the dark theme.
		Action<string> showFunc = e.Type switch
		{
			ToastEvent.ToastType.Warning => ShowToastWarning,
			ToastEvent.ToastType.Error => ShowToastError,
			ToastEvent.ToastType.Message => ShowToast,
			_ => ShowToast,
		};

		// InvokeAsync runs the call on the component's dispatcher.
		await InvokeAsync(() => showFunc(e.Text));
	}

	private void ShowToast(string text)
	{
		ShowToast(text, "dark");
	}

	private void ShowToastError(string text)
	{
		ShowToast(text, "error");
	}

	private void ShowToastWarning(string text)
	{
		ShowToast(text, "warning");
	}

	private void ShowToast(string text, string themeColor)
	{
		// The element must already be assigned when a toast arrives; the ! only silences the
		// compiler.
		_notificationElement!.Show(new NotificationModel()
		{
			Text = text,
			ThemeColor = themeColor,
			ShowIcon = false,
		});
	}

	private void SetTitle(SetTitleEvent e)
	{
		_title = e.Title;
		// Not awaited; the queued re-render shows the new title.
		InvokeAsync(StateHasChanged);
	}

	private void OnWindowResized(object? sender, BlazorPro.BlazorSize.BrowserWindowSize e)
	{
		// The new window size is dropped; subscribers get only the notification.
		EventBus.Publish(new WindowResizedEvent());
	}

	protected override void Dispose(bool disposing)
	{
		if (!disposing)
		{
			return;
		}

		// The same method groups are passed as in OnInitialized so the bus can match and remove
		// them.
		EventBus.Unsubscribe<ToastEvent>(ShowToast);
		EventBus.Unsubscribe<SetTitleEvent>(SetTitle);
	}
}
