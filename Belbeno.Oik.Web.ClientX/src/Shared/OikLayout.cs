/*
 * Hosts the shared page chrome: it holds the title and icon that pages set, shows toast
 * notifications, and tracks the browser window size. On initialization it starts the
 * infrastructure, passing whether this is the standalone variant. It then reads the window size,
 * stores a derived grid height and the window width on the infrastructure, and subscribes to toast
 * events. After the first render it also listens for resizes, and DisposeAsync detaches both
 * handlers before disposing the infrastructure.
 */
using BlazorPro.BlazorSize;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Services;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Shared;

public class OikLayout : LayoutComponentBase, IAsyncDisposable
{
    public string Title { get; private set; } = string.Empty;
    public PageIcon Icon { get; private set; }
    protected TelerikNotification NotificationElement { get; set; } = default!;

    [Inject] protected IInfrastructure Infrastructure { get; set; } = default!;
    [Inject] protected IJsInterop JsInterop { get; set; } = default!;
    [Inject] protected IEventBus EventBus { get; set; } = default!;
    [Inject] private ResizeListener Listener { get; set; } = default!;

    protected BrowserWindowSize Window { get; set; } = new();
    /// <summary>
    /// True for StandaloneLayout and any subclass of it, since this is a runtime type check.
    /// </summary>
    public bool IsStandaloneLayout => this is StandaloneLayout;

    #region Overrides

    protected override async Task OnInitializedAsync()
    {
        // Start runs before the height calculation below, which reads Infrastructure.AppConfig.
        await Infrastructure.Start(IsStandaloneLayout);

        var mainPanelSize = await Listener.GetBrowserWindowSize();
        Window = mainPanelSize;

        Infrastructure.GridVisibleHeight = CalculateGridVisibleHeight(Window.Height);
        Infrastructure.WindowWidth = Window.Width;

        EventBus.Subscribe<ToastEvent>(ShowToast);

        await base.OnInitializedAsync();
    }

    #endregion

    #region Methods

    public void SetTitle(String title)
    {
        Title = title;
        // InvokeAsync schedules the re-render on the renderer's dispatcher, so these setters can
        // be called from outside it; the returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    public void SetIcon(PageIcon icon)
    {
        Icon = icon;
        InvokeAsync(StateHasChanged);
    }

    public void SetTitleAndIcon(String title, PageIcon icon)
    {
        Title = title;
        Icon = icon;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Handler for toast events from the bus; IsError picks the error styling.
    /// </summary>
    private void ShowToast(ToastEvent e)
    {
        if (e.IsError)
            ShowToastError(e.Text);
        else
            ShowToast(e.Text);
    }

    public void ShowToast(String text)
    {
        ShowToast(text, "dark");
    }

    public void ShowToastError(String text)
    {
        ShowToast(text, "error");
    }

    private void ShowToast(String text, String themeColor)
    {
        // The icon is hidden; the theme colour string is the only difference between normal and
        // error toasts.
        NotificationElement.Show(new NotificationModel
        {
            Text = text,
            ThemeColor = themeColor,
            ShowIcon = false
        });
    }

    #endregion

    #region OnExecuted

    protected override void OnAfterRender(Boolean firstRender)
    {
        if (firstRender)
        {
            // Subscribed once on first render; the handler is detached in DisposeAsync.
            Listener.OnResized += OnWindowResized;
        }
    }

    private void OnWindowResized(Object? a, BrowserWindowSize window)
    {
        Window = window;

        Infrastructure.GridVisibleHeight = CalculateGridVisibleHeight(Window.Height);
        Infrastructure.WindowWidth = window.Width;

        // Published after the infrastructure values are updated, so subscribers read the new
        // sizes.
        EventBus.Publish(new WindowResizedEvent());
    }

    #endregion

    /// <summary>
    /// 90% of the window minus one header per top panel and one pager, for example height 1000 with
    /// 2 top panels gives 900 - 96 - 42 = 762.
    /// </summary>
    protected Int32 CalculateGridVisibleHeight(Int32 windowHeight)
    {
        return Convert.ToInt32(Math.Round(windowHeight * 0.9) -
                               Infrastructure.AppConfig.TopPanels.Count * HeaderHeightPx -
                               PagerHeightPx);
    }

    public virtual async ValueTask DisposeAsync()
    {
        // Detached before the infrastructure is disposed so a late resize cannot write to it.
        Listener.OnResized -= OnWindowResized;
        EventBus.Unsubscribe<ToastEvent>(ShowToast);
        await Infrastructure.DisposeAsync();
    }

    #region Constants

    private const int HeaderHeightPx = 48;
    private const int PagerHeightPx = 42;

    #endregion
}
