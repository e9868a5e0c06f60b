/*
 * Writes a grid bar's layout as XML: a "bar" element with Dock, WidthInCells and
 * ContextResourcesIndex attributes, then an "items" element holding one "item" per bar item with
 * its column, row, optional far-align flag and the document's own serialized content. Both public
 * entry points store the writer in a shared field, run the same core, and clear the field
 * afterwards, so calls on one instance must not overlap. WidgetCount then reports how many items
 * the latest run wrote.
 */
using System.Text;
using System.Xml;
using AppBaseNs.Interfaces;
using Tin.Core;

namespace AppBaseNs.UiBlocks.GridBarNs {
    
    public sealed class GridBarSerializer : IDisposable {

        private readonly IGridBar _grid;
        private XmlWriter _writer;

        public int WidgetCount { get; private set; }

        public GridBarSerializer(IGridBar grid) {
            _grid = grid;
        }

        /// <summary>
        /// Without settings, output is indented with one space per level.
        /// </summary>
        public void SerializeToString(StringBuilder sb, string rootElementName, XmlWriterSettings writerSettings = null) {
            if (writerSettings == null) {
                writerSettings = new XmlWriterSettings() {
                    Indent = true,
                    IndentChars = " ",
                };
            }
            _writer = XmlWriter.Create(sb, writerSettings);
            try {
                SerializeToXmlWriterCore();
            } finally {
                // Closing flushes the writer, so any buffered text reaches sb before the method
                // returns.
                _writer.Close();
                _writer = null;
            }
        }

        public void SerializeToXmlWriter(XmlWriter writer) {
            // The caller keeps ownership of this writer; it is neither flushed nor closed here.
            _writer = writer;
            try {
                SerializeToXmlWriterCore();
            } finally {
                _writer = null;
            }
        }

        private void SerializeToXmlWriterCore() {
            _writer.WriteStartElement("bar");
            WriteAll();
            _writer.WriteEndElement();
        }

        private void WriteAll() {
            // Reset on every write, so it counts only widgets from the latest serialization.
            WidgetCount = 0;

            // These attributes must come before the items element, because XmlWriter accepts
            // attributes only right after a start tag.
            _writer.WriteAttributeString("Dock", _grid.Dock.ToString());
            _writer.WriteAttributeString("WidthInCells", $"{_grid.WidthInCells}");
            _writer.WriteAttributeString("ContextResourcesIndex", $"{_grid.ContextResourcesIndex}");
            // An empty bar writes no items element; the loader then stops after reading the bar's
            // attributes.
            if (_grid.Items.Count > 0) {
                _writer.WriteStartElement("items");
                foreach (IGridBarItem item in _grid.Items) {
                    _writer.WriteStartElement("item");
                    // Writes XIndex and YIndex, not GridColumn and GridRow, so positions saved are
                    // the design positions.
                    _writer.WriteAttributeString("Col", $"{item.XIndex}");
                    _writer.WriteAttributeString("Row", $"{item.YIndex}");
                    // IsFar appears only when true; a missing attribute stands for false.
                    if (item.IsFarAlign) {
                        _writer.WriteAttributeString("IsFar", "1");
                    }
                    // An item without a document still gets an item element with its position and
                    // is still counted.
                    item.Document?.Serialize(_writer);
                    _writer.WriteEndElement();                    
                    WidgetCount++;

                }
                _writer.WriteEndElement();                
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GridBarSerializer() {
            Dispose(false);
        }

        private void Dispose(bool disposing) {
            ReleaseUnmanagedResources();
        }

        private void ReleaseUnmanagedResources() {
        }

    }
}
