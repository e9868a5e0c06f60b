/*
 * Code-behind for the documents catalog view: it keeps the catalog pager's page size in step with
 * the catalog's height and puts keyboard focus in the name filter whenever the view renders.
 */
using System.Windows;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog
{
    /// <summary>
    /// Interaction logic for DocumentsCatalogDocumentView.xaml
    /// </summary>
    public partial class DocumentsCatalogDocumentView
    {
        public DocumentsCatalogDocumentView()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // This runs on every render pass, not just the first.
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
            // The cast truncates, so an ActualHeight of 740 gives (740 - 40) / 35 = 20.
            CatalogPager.PageSize = (int) ((Catalog.ActualHeight - 40) / 35);
        }

        private void OnPreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Marking file drags handled in the preview phase stops inner elements from
                // processing this DragOver.
                e.Handled = true;
            }
        }
    }
}
