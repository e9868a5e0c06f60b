/*
 * Code-behind for the side catalog control. It focuses FilterName on every render, and it
 * recomputes CatalogPager's page size whenever Catalog loads or changes size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsSideCatalog;

public partial class DocumentsSideCatalogView : UserControl
{
	public DocumentsSideCatalogView()
	{
		InitializeComponent();
	}

	protected override void OnRender(DrawingContext drawingContext)
	{
		base.OnRender(drawingContext);

		FilterName.Focus();
	}

	private void Catalog_OnLoaded(object sender, RoutedEventArgs e)
	{
		UpdatePageSize();
	}

	private void Catalog_OnSizeChanged(object sender, SizeChangedEventArgs e)
	{
		UpdatePageSize();
	}

	private void UpdatePageSize()
	{
		// The int cast truncates. For example, a height of 380 gives (380 - 10) / 35 = 10.57,
		// which becomes 10 items per page.
		CatalogPager.PageSize = (int)((Catalog.ActualHeight - 10) / 35);
	}
}
