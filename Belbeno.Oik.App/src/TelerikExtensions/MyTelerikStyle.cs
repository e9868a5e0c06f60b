/*
 * Install writes fixed font sizes of 13, 12 and 16 and a corner radius of 4 into the shared
 * Telerik Material palette.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace AppNs.TelerikExtensions
{
    public class MyTelerikStyle
    {
        public static void Install()
        {
            MaterialPalette.Palette.FontSize = 13;
            MaterialPalette.Palette.FontSizeS = 12;
            MaterialPalette.Palette.FontSizeL = 16;
            MaterialPalette.Palette.CornerRadius = new CornerRadius(4);
        }
    }
}
