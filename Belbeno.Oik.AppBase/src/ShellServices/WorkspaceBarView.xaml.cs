/*
 * Code-behind for the workspace bar that receives its view model once the view loads. It then
 * attaches the history menu's Opening handler and fills the page menu each time it opens. Openings
 * that really come from a closing click are turned back into a close.
 */
using System;
using System.Windows.Controls;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace AppBaseNs.ShellServices;

internal partial class WorkspaceBarView: UserControl
{
    private WorkspaceBar? _viewModel = null;
    /// <summary>
    /// Zero ticks means no recent opening is recorded.
    /// </summary>
    private DateTime _popupOpenTime = new(0);

    public WorkspaceBarView()
    {
        InitializeComponent();
    }

    public void OnModelLoaded(WorkspaceBar viewModel)
    {
        _viewModel = viewModel;

        if (TryFindResource("HistoryContextMenu") is RadContextMenu historyContextMenu)
            historyContextMenu.Opening += viewModel.HistoryContextMenu_OnOpening;
    }

    private void PageMenu_OnOpening(object sender, RadRoutedEventArgs e)
    {
        if (CoreVars.IsPopupClosingService)
        {
            if (Bootstrapper.LastMouseLeftButtonDownEventInfo.InPopupClosing)
            {
                PageMenu.IsOpen = false;
                return;
            }
        }
        else
        {
            // A second opening within 3 seconds closes the menu and clears the time, so the next
            // opening proceeds; for example, openings 2 seconds apart close, then the third opens.
            if (_popupOpenTime.Ticks != 0)
            {
                if (DateTime.Now.Subtract(_popupOpenTime).TotalSeconds < 3)
                {
                    _popupOpenTime = new DateTime(0);
                    PageMenu.IsOpen = false;
                    return;
                }
            }
            _popupOpenTime = DateTime.Now;
        }

        PageMenu.ItemsSource = _viewModel!.GetPageMenuItems();
    }
}
