/*
 * Shows the hot-key list in one shared popup centred over the given extra window, or over the main
 * application window when none is given. The popup closes on a left click or key press inside it
 * and on a click outside, since StaysOpen is false; its Closed handler clears the static
 * reference.
 */
using AppBaseNs.Interfaces;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AppBaseNs.UiBlocks.ExtraWindows;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.HotKeys;

public static class HotKeysPopupController
{
    private static Popup _popup;
    public static void ShowPopup( IExtraWindow extraWindow, IList<HotKeyPresentation> items )
    {
        ClosePopup();
        // Entries with CustomId -1 or a command that cannot execute are left out, and the rest
        // sort by SortIx, then Key, then Modifiers. The query is deferred, so CanExecute runs when
        // the view enumerates Items.
        var viewModels = items?.Where( it => it.CustomId != -1 && it.Command.CanExecute( it.CommandParameter ) )
            .OrderBy( it => ( it.SortIx, it.Key, it.Modifiers ) );
        if (viewModels == null)
        {
            return;
        }
        var hotKeysViewModel = new HotKeysViewModel
        {
            Items = viewModels
        };
        var hotKeysView = new HotKeysView( hotKeysViewModel );
        _popup = new Popup
        {
            PlacementTarget = extraWindow?.Control ?? Application.Current.MainWindow,
            Placement = PlacementMode.Center,
            Child = hotKeysView,
            StaysOpen = false
        };
        _popup.MouseLeftButtonDown += _popup_MouseLeftButtonDown;
        _popup.KeyDown += _popup_KeyDown;
        _popup.Closed += _popup_Closed;
        _popup.IsOpen = true;
    }

    private static void _popup_Closed( object sender, EventArgs e )
    {
        _popup = null;
    }

    public static void ClosePopup()
    {
        if (_popup == null)
        {
            return;
        }
        _popup.IsOpen = false;
        _popup = null;
    }

    private static void _popup_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
        ClosePopup();
    }

    private static void _popup_KeyDown( object sender, KeyEventArgs e )
    {
        ClosePopup();
    }
}
