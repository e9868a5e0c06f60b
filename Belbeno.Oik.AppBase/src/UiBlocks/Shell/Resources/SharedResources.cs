/*
 * Loads the shell's shared style dictionary from a XAML resource on first read and caches it.
 */
using System;
using System.Windows;

namespace AppBaseNs.UiBlocks.Shell.Resources
{
	/// <summary>
	/// Contains all sharable resources of Shell.
	/// </summary>
	public static class SharedResources
	{
		private static ResourceDictionary _dictionary;
		public static ResourceDictionary Dictionary
		{
			// A failed load throws and leaves the field null, so the next read tries again.
			get { return _dictionary ?? (_dictionary = (ResourceDictionary)Application.LoadComponent(
				  new Uri("/Belbeno.Oik.AppBase;component/UiBlocks/Shell/Resources/Styles.xaml", UriKind.Relative))); }
		}

		public static string SystemCloseButtonStyleKey { get { return "SystemCloseButton"; } }
	}
}
