using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Serilog.Events;

namespace AppBaseNs.UiBlocks.Popups;

/// <summary>
/// Логика взаимодействия для PopupPanelView.xaml
/// </summary>
public partial class PopupPanelView : UserControl
{
	public PopupPanelView()
	{
		InitializeComponent();
		AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(PopupPanelView_OnMouseLeftButtonUp), true);
		MouseEnter += (_, e) =>
		{
			if (e.LeftButton == MouseButtonState.Released)
				CoreVars.Flag01 = false;
		};
	}

	/// <summary>
	/// Flag01 is set for the time the left button is held within the panel; tunnelling preview sets
	/// it before child handlers run.
	/// </summary>
	private void PopupPanelView_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		JoLog.Write(LogEventLevel.Information, 11, 10, () =>
			$"PopupPanelView_OnPreviewMouseLeftButtonDown source={e.Source} orig_source={e.OriginalSource} sender={sender}");
		CoreVars.Flag01 = true;
	}

	private void PopupPanelView_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		JoLog.Write(LogEventLevel.Information, 11, 10, () =>
			$"PopupPanelView_OnMouseLeftButtonUp source={e.Source} orig_source={e.OriginalSource} sender={sender}");
		// Cleared on button release; if the release happens outside the panel this handler does
		// not run, and the flag is cleared when the pointer re-enters with the button released.
		CoreVars.Flag01 = false;
	}

	private void PopupPanelView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		JoLog.Write(LogEventLevel.Information, 11, 10, () =>
			$"PopupPanelView_OnMouseLeftButtonDown source={e.Source} orig_source={e.OriginalSource} sender={sender}");
	}
}
