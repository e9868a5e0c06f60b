/*
 * Code-behind for the document catalog grid. It sizes the pager to the grid's height, handles file
 * drags during the drag-over preview, and passes the selected row's DocProxy to the view model.
 * The view model reference only arrives through OnModelLoaded, so selection changes made before
 * then are ignored.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
    public partial class DocumentsManagerView
    {
        private DocumentsManagerViewModel _viewModel;

        public DocumentsManagerView()
        {
            InitializeComponent();
        }

        internal void OnModelLoaded(DocumentsManagerViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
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
            // Reserves 40 units for the header and counts whole 35-unit rows, truncating the
            // result: a height of 390 gives (390 - 40) / 35 = 10 rows.
            CatalogPager.PageSize = (int) ((Catalog.ActualHeight - 40)/35.0);
        }

        private void OnPreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Setting Handled stops later handlers on this preview route from processing file
                // drags.
                e.Handled = true;
            }
        }

        private void Catalog_OnSelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            // Only the first added cell counts; a change that only removes cells has none and
            // leaves CurrentDocument unchanged.
            var cell = e.AddedCells.FirstOrDefault();
            if (cell == null)
            {
                return;
            }
            // The as-cast gives null for a non-DocProxy item, which clears CurrentDocument.
            _viewModel.CurrentDocument = cell.Item as DocProxy;
        }
    }
}
