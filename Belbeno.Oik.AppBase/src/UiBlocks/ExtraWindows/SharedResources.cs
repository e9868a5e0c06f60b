/*
 * Loads the shared style dictionary for extra windows on first access and returns the same
 * instance afterwards, so every extra window merges one shared dictionary.
 */
using System;
using System.Windows;

namespace AppBaseNs.UiBlocks.ExtraWindows
{
    //---------------------------------------------------------

    public static class SharedResources
    {
        private static ResourceDictionary _dictionary;

        public static ResourceDictionary Dictionary
        {
            get {
                if (_dictionary != null)
                    return _dictionary;

                _dictionary = (ResourceDictionary) Application.LoadComponent(new Uri("/Belbeno.Oik.AppBase;component/UiBlocks/ExtraWindows/Styles.xaml", UriKind.Relative));
                return _dictionary;
            }
        }
    }
}
