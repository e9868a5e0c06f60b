using System.Globalization;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Shared;

/// <summary>
/// Base for pages and page panes hosted in the main layout. With EnableRefreshes set, Refresh runs every
/// RefreshPeriod (TickCount counts the runs) until the page is disposed.
/// </summary>
public abstract class OikPage : OikComponent
{
    private static readonly TimeSpan RefreshPeriod = TimeSpan.FromSeconds(5);
    private readonly CancellationTokenSource _refreshCts = new();
    private bool _refreshStarted;

    /// <summary>The predefined dialogs the root component cascades.</summary>
    [CascadingParameter]
    public DialogFactory Dialogs { get; set; } = null!;

    /// <summary>Refresh the page's data periodically.</summary>
    protected bool EnableRefreshes { get; set; }

    /// <summary>Number of periodic refreshes so far.</summary>
    protected int TickCount { get; private set; }

    /// <summary>Two-letter code of the UI language ("ru", "en").</summary>
    protected static string LangCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    protected virtual Task Refresh() => Task.CompletedTask;

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        if (!_refreshStarted)
        {
            _refreshStarted = true;
            _ = RefreshLoop();
        }
        await base.SetParametersAsync(parameters);
    }

    private async Task RefreshLoop()
    {
        using var timer = new PeriodicTimer(RefreshPeriod);
        try
        {
            while (await timer.WaitForNextTickAsync(_refreshCts.Token))
            {
                if (!EnableRefreshes) continue;
                TickCount++;
                await InvokeAsync(async () =>
                {
                    await Refresh();
                    StateHasChanged();
                });
            }
        }
        catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException)
        {
        }
    }

    protected override void Dispose(bool disposing)
    {
        _refreshCts.Cancel();
        base.Dispose(disposing);
    }
}
