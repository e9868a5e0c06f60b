/*
 * Grid cell widget that is also an ICommand, with a margin, row and column spans, and XML
 * serialization.
 */
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace AppBaseNs.Interfaces
{
    public interface ICellDocument : IWidget, ICommand
    {
        bool Visible { get; set; }
        Thickness Margin { get; }
        int RowSpan { get; }
        int ColSpan { get; }

        void Serialize(XmlWriter writer);
    }
}
