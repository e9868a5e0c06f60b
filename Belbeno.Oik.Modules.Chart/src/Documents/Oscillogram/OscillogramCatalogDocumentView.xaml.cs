using System.Windows;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram;

/// <summary>
/// Interaction logic for OscillogramCatalogDocumentView.xaml
/// </summary>
public partial class OscillogramCatalogDocumentView
{
    public OscillogramCatalogDocumentView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Событие устанавливает PageSize
    /// </summary>
    private void Catalog_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The grid has no laid-out size before Loaded, so the first page size is set here.
        UpdatePageSize();
    }

    /// <summary>
    /// Событие выполняет пересчет PageSize
    /// </summary>
    private void Catalog_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Every resize changes how many rows fit, so the page size is recomputed each time.
        UpdatePageSize();
    }

    private void UpdatePageSize()
    {
        // As the documents catalog: 40 px for the header, 35 px per row.
        CatalogPager.PageSize = (int) ((Catalog.ActualHeight - 40) / 35);
    }
}
