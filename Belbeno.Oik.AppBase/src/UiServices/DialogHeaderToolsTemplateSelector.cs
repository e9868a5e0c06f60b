/*
 * Picks the header-tools template for a dialog from its DialogOptions. A NormalHeader uses
 * NormalTemplate when IsSmallCloseButton is set and NormalTemplateWithoutSmallButtons otherwise.
 * Both thin header types share ThinTemplate, and any other item or header type gets null.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiServices
{
	public class DialogHeaderToolsTemplateSelector : DataTemplateSelector
	{
		public DataTemplate NormalTemplate { get; set; }

		public DataTemplate NormalTemplateWithoutSmallButtons { get; set; }

		public DataTemplate ThinTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			DialogPresenter presenter = null;
			if (item is DialogPresenter dialogPresenter)
			{
				presenter = dialogPresenter;
			}
			if (presenter == null)
				return null;
			var opts = presenter.DialogOptions;
			var headerType = opts.HeaderType;

			switch (headerType)
			{
				case DialogHeaderType.NormalHeader:
					return opts.IsSmallCloseButton ? NormalTemplate : NormalTemplateWithoutSmallButtons;
				
				case DialogHeaderType.ThinHeader:
				case DialogHeaderType.ThinHeaderAndOverlay:
					return ThinTemplate;
			}

			return null;
		}
	}
}
