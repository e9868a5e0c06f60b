/*
 * Maps keypad keys to main-keyboard keys so one chord covers both: Add to OemPlus, Subtract to
 * OemMinus, NumPad7 to D7; other keys pass unchanged.
 */
using System.Windows.Input;

namespace AppBaseNs.UiBlocks.HotKeys;

public static class KeysUtils
{
    public static Key ToMasterKey(Key key)
    {
        return key switch
        {
            Key.Add => Key.OemPlus,
            Key.Subtract => Key.OemMinus,
            Key.NumPad0 => Key.D0,
            { } x and >= Key.NumPad0 and <= Key.NumPad9 => Key.D0 + ( x - Key.NumPad0 ),
            _ => key
        };
    }
}
