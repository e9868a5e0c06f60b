/*
 * Hosts a secondary WPF window and exposes it through IExtraWindow, mostly by forwarding each
 * interface member to the matching Window property. A static class handler records the timestamp
 * and source of every left-button press in any ExtraWindow into
 * Bootstrapper.LastMouseLeftButtonDownEventInfo. Key presses are turned into hotkeys by
 * Infrastructure.Instance, using a context built from this window and its WorkspaceHolder. Gaining
 * keyboard focus asks the current workspace, if there is one, to validate its focus. Drags over
 * the window itself are refused.
 */
using System.Windows;
using System.Windows.Input;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.HotKeys;

namespace AppBaseNs.UiBlocks.ExtraWindows
{
public partial class ExtraWindow : IExtraWindow
{
/// <summary>
/// Registered once for the type, so every instance shares the handler, and as a WPF class handler
/// it runs before instance handlers for the same event.
/// </summary>
static ExtraWindow()
	{
	System.Windows.EventManager.RegisterClassHandler(typeof(ExtraWindow), PreviewMouseLeftButtonDownEvent,
		new MouseButtonEventHandler(ClassOnPreviewMouseLeftButtonDown));
	}
static void ClassOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
	Bootstrapper.LastMouseLeftButtonDownEventInfo.Apply(e.Timestamp, e.OriginalSource);
	}

System.Windows.Controls.Control IExtraWindow.Control
	{
	get { return this; }
	}

object IExtraWindow.Header
	{
	get { return Title; }
	// A null header clears the Title, and any other object is shown through its ToString text.
	set { Title = (value != null) ? value.ToString() : null; }
	}

object IExtraWindow.Icon
	{
	get { return Icon; }
	// A value that is not an ImageSource sets the icon to null instead of throwing.
	set { Icon = value as System.Windows.Media.ImageSource; }
	}

public IWorkspaceHolder WorkspaceHolder { get; }

public ExtraWindow(IWorkspaceHolder workspaceHolder)
	{
	WorkspaceHolder = workspaceHolder;
	// Merged before InitializeComponent so that resource references in the XAML can resolve
	// against the shared dictionary.
	Resources.MergedDictionaries.Add(SharedResources.Dictionary);
	InitializeComponent();
	}

protected override void OnDragOver(DragEventArgs e)
	{
	base.OnDragOver(e);
	//	Prevent move/copy with data dragged-over this window but outside any bar
	e.Effects = DragDropEffects.None;
	e.Handled = true;	//	To resolve cursor feedback
	}

void IExtraWindow.BringToFront()
	{
	var wasTopmost = Topmost;
	// Turning Topmost off and then on raises the window above other windows, and restoring the
	// saved value leaves its pinned state as it was.
	Topmost = false;
	Topmost = true;
	Topmost = wasTopmost;
	}

void IExtraWindow.SetShowInTaskbar(bool value)
	{
	ShowInTaskbar = value;
	}

System.Windows.Rect IExtraWindow.GetWindowRectangle()
	{
	var p0 = PointToScreen(new System.Windows.Point(0, 0));
	var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);

	var w = ActualWidth;
	var h = ActualHeight;

	// Compensate for invisible chrome when maximized (MahApps)
	if (WindowState == System.Windows.WindowState.Maximized)
		{ w -= 16; h -= 16; }

	// PointToScreen gives device pixels, so dividing by the DPI scale turns them into the same
	// units as ActualWidth and ActualHeight; at a scale of 1.5, a screen X of 300 becomes 200.
	return new System.Windows.Rect(
		p0.X / dpi.DpiScaleX,
		p0.Y / dpi.DpiScaleY,
		w,
		h);
	}

void Window_OnPreviewKeyDown(object sender, KeyEventArgs e)
	{
	var hotKey = Infrastructure.Instance.ResolveHotKey(new HotKeysCollectorContext(this, WorkspaceHolder), e);
	if (null == hotKey)
		return;
	Infrastructure.Instance.ExecuteHotKeyCommand(hotKey);
	// Marked handled only when a hotkey was resolved, so all other keys still reach the focused
	// control.
	e.Handled = true;
	}

void Window_OnIsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
	{
	// Both focus handlers react only to gaining focus; Workspace may be null, in which case
	// nothing happens.
	if ((bool)e.NewValue)
		WorkspaceHolder.Workspace?.ValidateFocus();
	}

void Window_OnIsKeyboardFocusWithinChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
	{
	if ((bool)e.NewValue)
		WorkspaceHolder.Workspace?.ValidateFocus();
	}

event System.EventHandler IExtraWindow.Activated { add{ Activated+=value; } remove{ Activated-=value; } }

System.Windows.WindowStartupLocation IExtraWindow.WindowStartupLocation
	{
	get { return WindowStartupLocation; }
	}

System.Windows.WindowState IExtraWindow.WindowState
	{
	get { return WindowState; }
	set { WindowState = value; }
	}

double IExtraWindow.Top
	{
	get { return Top; }
	set { Top = value; }
	}

double IExtraWindow.Left
	{
	get { return Left; }
	set { Left = value; }
	}

double IExtraWindow.Width
	{
	get { return Width; }
	set { Width = value; }
	}

double IExtraWindow.MinWidth
	{
	get { return MinWidth; }
	set { MinWidth = value; }
	}

double IExtraWindow.MaxWidth
	{
	get { return MaxWidth; }
	set { MaxWidth = value; }
	}

double IExtraWindow.Height
	{
	get { return Height; }
	set { Height = value; }
	}

double IExtraWindow.MinHeight
	{
	get { return MinHeight; }
	set { MinHeight = value; }
	}

double IExtraWindow.MaxHeight
	{
	get { return MaxHeight; }
	set { MaxHeight = value; }
	}

void IExtraWindow.Show()
	{
	base.Show();
	}

void IExtraWindow.Close()
	{
	base.Close();
	}
}//	eow
}
