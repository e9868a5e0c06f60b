/*
 * Shows in-app toasts through a Telerik RadDesktopAlertManager placed at the bottom-right corner
 * of the window the message came from. The public methods marshal to the UI thread. The private
 * Show then makes sure a manager exists for the sender's current window rectangle, computes the
 * duration and chooses the error style. The manager is cached together with the rectangle it was
 * built for, and it is rebuilt whenever that rectangle differs. If no window can be resolved, the
 * toast is silently dropped.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ExtraWindows;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Utils;
using AppBaseNs.Resources;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Animation;

namespace AppBaseNs.Windows;

public class ToastServiceRadDesktopAlert : IToastService
{
    private const int MinDuration = 3000;

    private const int MaxDuration = 7000;

    private const int DurationPerCharacter = 50;

	/// <summary>
	/// Stays null until the first BuildManager; DoesCurrentManagerComply checks for that before
	/// reuse.
	/// </summary>
	private RadDesktopAlertManager _manager = null!;

	/// <summary>
	/// The window rectangle the cached manager was positioned for.
	/// </summary>
	private Rect _senderWindowRect;

    private void Show(ToastLevel level, object sender, string content, bool stayLonger)
	{
		if (!EnsureManager(sender))
		{
			return;
		}
		var ratio = stayLonger ? 1.5 : 1.0;
		// Uses the same floor, ratio and cap as the notify-send variant. The cast truncates,
		// although the result is always a whole number because the length is multiplied by 50 and
		// then by 1.0 or 1.5.
		var duration = Math.Min(MaxDuration, Math.Max(MinDuration, content.Length * DurationPerCharacter) * ratio);
		// Info toasts pass a null style and keep the manager's default look; a missing error
		// resource also yields null.
		var style = level == ToastLevel.Error ? Infrastructure.Instance.TryGetResource<ResourceKey>(() => ArKeys.ToastErrorStyle) as Style : null;
		_manager.ShowAlert(new DesktopAlertParameters
		{
			Content = content, 
			ShowDuration = (int)duration,
			DesktopAlertStyle = style
		}, true);
	}

	public void ShowError(object sender, string content, bool stayLonger = true)
	{
        // Building the manager and reading window geometry touch WPF objects, so the work is
        // queued onto the UI thread.
        Execute.OnUIThread(() => Show(ToastLevel.Error, sender, content, stayLonger));
    }

	public void Show(object sender, string content, bool stayLonger = false)
	{
        Execute.OnUIThread(() => Show(ToastLevel.Info, sender, content, stayLonger));
    }

	private bool EnsureManager(object sender)
	{
		// First the sender is treated as a visual element whose hosting window is looked up.
		// Failing that, an extra window is resolved, and with none found the main window is used.
		// The method returns false only when the main window is also absent.
		if (!TryGetSenderWindowRect(sender as DependencyObject, out var windowRect) && 
		    !TryGetSenderWindowRect(GetExtraWindow(sender), out windowRect))
		{
			return false;
		}

		if (!DoesCurrentManagerComply(windowRect))
		{
			BuildManager(windowRect);
		}

		return true;
	}

	private static IExtraWindow? GetExtraWindow(object sender)
	{
		if (sender is IExtraWindow extraWindow)
		{
			return extraWindow;
		}

		// For documents it walks document, then workspace holder, then workspace window; a null at
		// any step gives null.
		return (sender as IDocument)?.TryGetWorkspaceHolder()?.TryGetWorkspaceWindow()?.Window;
	}

	private static bool TryGetSenderWindowRect(DependencyObject? sender, out Rect rect)
    {
        if (sender == null)
        {
            rect = Rect.Empty;
            return false;
        }
        var window = Window.GetWindow(sender);
        if (window == null)
        {
            rect = Rect.Empty;
            return false;
        }
        rect = window.GetWindowRectangle();
        return true;
    }

	/// <summary>
	/// A null extraWindow is not a failure here; it falls back to Application.Current.MainWindow.
	/// </summary>
	private static bool TryGetSenderWindowRect(IExtraWindow? extraWindow, out Rect rect)
	{
		if (extraWindow != null)
		{
			rect = extraWindow.GetWindowRectangle();
			return true;
		}
		var window = Application.Current.MainWindow;
        if (window == null)
        {
	        rect = Rect.Empty;
			return false;
		}
        rect = window.GetWindowRectangle();
		return true;
	}

	private bool DoesCurrentManagerComply(Rect windowRect)
	{
		// Rect equality is exact, so any move or resize of the sender window leads to a new
		// manager on the next toast.
		return _manager != null && _senderWindowRect == windowRect;
	}

	private void BuildManager(Rect senderWindowRect)
    {
        _senderWindowRect = senderWindowRect;
        var screenRect = WindowUtil.GetPrimaryScreenRect();
		// The offset runs from the work area's bottom-right corner to the window's, with a further
		// 5-pixel inset. With the window corner at (1200,800) and the work area corner at
		// (1920,1040), the position is (-725,-245).
		var position = senderWindowRect.BottomRight.Subtract(screenRect.BottomRight).Subtract(new Point(5, 5));
		_manager = new RadDesktopAlertManager(AlertScreenPosition.BottomRight, position)
		{
			AlertsDistance = 5,
			ShowAnimation = new SlideAnimation()
			{
				SlideMode = SlideMode.Bottom, 
				Direction = AnimationDirection.In,
				SpeedRatio = 0.5
			},
			HideAnimation = new SlideAnimation()
			{
				SlideMode = SlideMode.Bottom, 
				Direction = AnimationDirection.Out,
				SpeedRatio = 0.1
			}
		};
	}
}
