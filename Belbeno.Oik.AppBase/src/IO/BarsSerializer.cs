/*
 * Writes bars as one "bars" XML element, delegating each bar to a GridBarSerializer and tallying
 * bars and widgets written. SerializeToString wraps a StringBuilder in an XmlWriter with one-space
 * indentation by default and closes it even when writing throws.
 */
using System.Text;
using System.Xml;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.GridBarNs;

namespace AppBaseNs.IO;

internal sealed class BarsSerializer
{
    public int BarCount { get; private set; }

    public int WidgetCount { get; private set; }


    #region Конструктор

    public BarsSerializer()
    {
    }

    #endregion


    public void SerializeToString(IGridBar[] bars, StringBuilder sb, XmlWriterSettings writerSettings = null)
    {
        if (writerSettings == null) writerSettings = new XmlWriterSettings
        {
            Indent = true, IndentChars = " "
        };
        var writer = XmlWriter.Create(sb, writerSettings);
        try
        {
            SerializeToXmlWriter(bars, writer);
        }
        finally
        {
            writer.Close();
        }
    }

    public void SerializeToXmlWriter(IGridBar[] bars, XmlWriter writer)
    {
        // Counters are reset on each call, so they describe only the latest serialization.
        BarCount = 0;
        WidgetCount = 0;

        writer.WriteStartElement("bars");
        foreach (var bar in bars)
        {
            // Null bars and bars without items are skipped and not counted: for [bar with 3 items,
            // null, bar with 0 items] BarCount ends at 1.
            if (bar == null) continue;
            if (bar.Items.Count == 0) continue;
            using var serializer = new GridBarSerializer(bar);
            serializer.SerializeToXmlWriter(writer);
            BarCount = BarCount + 1;
            WidgetCount = WidgetCount + serializer.WidgetCount;
        }

        writer.WriteEndElement(); //bars
    }
}
