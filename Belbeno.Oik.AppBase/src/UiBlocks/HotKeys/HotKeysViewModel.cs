/*
 * Backs the hot-key view with the entries to list and a command that closes the shared popup.
 */
using System.Windows.Input;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.HotKeys;

public class HotKeysViewModel
{
    public IEnumerable<HotKeyPresentation> Items { get; set; }

    public ICommand CloseCommand { get; } = new RelayCommand( _ =>
    {
        HotKeysPopupController.ClosePopup();
    } );
}
