/*
 * Builds a GridBar from XML. Root attributes set Dock and WidthInCells, and each item element
 * under items becomes a cell document added at its row and column. The async variants run the same
 * synchronous build in a Task.Run task. The bar and root element are held in fields for the
 * current build, so two builds on one instance share them.
 */
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using Belbeno.Oik.Utils;

namespace AppBaseNs.UiBlocks.GridBarNs {
    
    public sealed class GridBarLoader : IDisposable 
    {
        private GridBar _bar;
        private XElement _docRoot;

        public GridBarLoader() { }

        public Task<IGridBar> BuildObjectFromXmlStringAsync(string text, LoadOptions options = LoadOptions.None) {
            return Task.Run(() => {
                return BuildObjectFromXmlString(text, options);
            });
        }

        public Task<IGridBar> BuildObjectFromXDocumentAsync(XElement docRoot) {
            return Task.Run(() => {
                return BuildObjectFromXDocument(docRoot);
            });
        }

        public IGridBar BuildObjectFromXmlString(string text, LoadOptions options = LoadOptions.None) {
            // Parses the whole text first; malformed XML throws from XDocument.Parse before any
            // bar is created.
            var xd = XDocument.Parse(text, options);
            return BuildObjectFromXDocument(xd.Root);
        }

        public IGridBar BuildObjectFromXDocument(XElement docRoot) {
            _docRoot = docRoot;
            if (_docRoot == null) {
                throw new SystemException("ERROR");
            }            
            // Each call creates a new bar that replaces the one from any earlier build.
            _bar = new GridBar(true);
            LoadObject();
            return _bar;
        }

        private void LoadObject () {
            foreach (XAttribute attr in _docRoot.Attributes()) {
                switch (attr.Name.LocalName) {
                    case "Dock":
                        _bar.Dock = ConvertUtils.Parse(attr.Value, System.Windows.Controls.Dock.Top);
                        break;
                    case "WidthInCells":
                        _bar.WidthInCells = ConvertUtils.Parse(attr.Value, 1);
                        break;
                    // Recognised but ignored; unknown attributes are skipped as well.
                    case "ContextResourcesIndex":
                        break;
                }
            }
            // A width of zero, whether from the attribute or the bar's initial value, is raised to
            // one.
            if (_bar.WidthInCells == 0 ){
                _bar.WidthInCells = 1;
            }

            // Without an items element the bar is returned with no items.
            var itemsElement = _docRoot.Element("items");
            if (itemsElement == null) {
                return;
            }
            itemsElement.Elements("item")
                .ForEach(LoadItem);
        }

        private void LoadItem(XElement itemElement) {
            if (itemElement == null) {
                return;
            }
            // Row, Col and IsFar keep these defaults when their attributes are missing; the values
            // passed to Parse apply only when an attribute is present.
            int row = 0;
            int col = 0;

            bool isFar = false;
            foreach (XAttribute attr in itemElement.Attributes()) {
                switch (attr.Name.LocalName) {
                    case "Row":
                        row = ConvertUtils.Parse(attr.Value, 1);
                        break;
                    case "Col":
                        col = ConvertUtils.Parse(attr.Value, 100);
                        break;

                    case "IsFar":
                        isFar = ConvertUtils.ParseBool(attr.Value, false);
                        break;
                }
            }
            // Failures while building or adding one item are written to the console and that item
            // is skipped, so the rest of the load continues. Results that are not ICellDocument
            // are dropped silently.
            try {
                var doc = DocumentLoader.BuildDocumentFromXElement(itemElement, DocumentRole.BarItem);
                if ( doc is not ICellDocument cdoc ) {
                    return;
                }
                var item = _bar.AddItemCore(cdoc, row, col);
                if (isFar ) {
                    item.IsFarAlign = true;
                }

            } catch (Exception ex) {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Suppressing finalization means the finalizer path runs only for loaders that are never
        /// disposed.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GridBarLoader() {
            Dispose(false);
        }

        private void Dispose(bool disposing) {
            ReleaseUnmanagedResources();
        }

        private void ReleaseUnmanagedResources() {
        }
    }
}
