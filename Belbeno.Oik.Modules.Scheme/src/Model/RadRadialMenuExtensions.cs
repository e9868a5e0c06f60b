/*
 * Adds entries to a Telerik radial menu. AddItem appends an item with a header, a command and an
 * enabled flag. AddEmptyItem appends a disabled item with no header that still takes up a slot in
 * the menu.
 */
using System;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Model;

public static class RadRadialMenuExtensions
{
    public static void AddItem(this RadRadialMenu menu, string name, ICommand command, bool isEnabled = true, Uri iconUri = null)
    {
        menu.Items.Add(new RadRadialMenuItem
        {
            Header = name,
            Command = command,
            IsEnabled = isEnabled
        });
    }

    public static void AddEmptyItem(this RadRadialMenu menu)
    {
        menu.Items.Add(new RadRadialMenuItem
        {
            IsEnabled = false
        });
    }
}
