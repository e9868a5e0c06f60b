/*
 * Code-behind for a tag grid: it gets the app clipboard from the IoC container when constructed,
 * keeps the view model passed to OnModelLoaded, and copies the row item of the first newly
 * selected cell into the clipboard's tag.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Telerik.Windows.Controls.GridView;

namespace AppBaseNs.UiServices
{
	public partial class TmTagsScreenView : UserControl
	{
		private readonly IAppClipboard _appClipboard;
		private TmTagsScreen _viewModel;

		public TmTagsScreenView()
		{
			InitializeComponent();

			_appClipboard = IoC.Get<IAppClipboard>();
		}

		internal void OnModelLoaded(TmTagsScreen viewModel)
		{
			_viewModel = viewModel;
		}

		private void Tags_OnSelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			// Clearing a selection adds no cells, so the clipboard keeps its last tag.
			if (e.AddedCells.FirstOrDefault() is not { } addedCell)
			{
				return;
			}

			_appClipboard.TmTag = addedCell.Item as Belbeno.Oik.Tm.Interfaces.TmTag;
		}
	}
}
