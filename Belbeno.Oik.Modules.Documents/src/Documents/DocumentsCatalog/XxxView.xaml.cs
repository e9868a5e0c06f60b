/*
 * Code-behind for the catalog view. It refocuses the name filter on every render, sizes the pager
 * to the rows that fit on load and resize, and marks file-drop drag-overs handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog;

public partial class XxxView : UserControl
{
    public XxxView()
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
        int heightHeader = 40;
        int heightLine = 35;
        // Assumes a fixed header and fixed row height, and the cast truncates. For example, 740 px
        // gives (740 − 40) / 35 = 20 rows.
        CatalogPager.PageSize = (int)((Catalog.ActualHeight - heightHeader) / heightLine);
    }

    private void OnPreviewDragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            // Marked handled only when files are being dragged.
            e.Handled = true;
        }
    }
}
