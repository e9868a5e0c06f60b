/*
 * Plain option classes carry settings into equipment, substation, document-overview and
 * property-grid dialogs, and an overlay definition turns its XML text into an XDocument on first
 * request and keeps it. Callers fill in the properties, and nothing here checks them.
 */
using AppBaseNs.DataServices;
using System;
using System.Windows;
using System.Xml.Linq;

namespace AppBaseNs.Interfaces
{
    public class SelectCimEquipmentOptions
    {
        public string Title { get; set; }
        public string OkButtonContent { get; set; }
        public string CancelButtonContent { get; set; }
        public Guid? DefaultEquipmentId { get; set; }
    }
    public class SelectCimSubstationOptions
    {
        public string Title { get; set; }
        public string OkButtonContent { get; set; }
        public string CancelButtonContent { get; set; }
        public Guid? DefaultSubstationId { get; set; }
    }
    

    public class DocumentOverviewOptions
    {
        public VarKey TargetDocFactoryId { get; set; }
        public VarKey TargetDocId { get; set; }
        public Guid TargetGlobalDocId { get; set; }
        public DocumentType TargetDocType { get; set; }
        public object TargetDocumentContext { get; set; }
    }

    public class PropertyGridEditorOptions
    {
        public string Title { get; set; }
        public string OkButtonContent { get; set; }
        public string CancelButtonContent { get; set; }
        /// <summary>
        /// NaN leaves the size unset, which keeps it apart from any real value such as 0.
        /// </summary>
        public double DialogWidth { get; set; } = double.NaN;
        public double DialogHeight { get; set; } = double.NaN;
        public GridLength? LabelColumnWidth { get; set; } = null;
    }

    public class OverlaysDef : IOverlaysDef
    {
        public string XmlContent { get; set; }
        public XDocument XDocument { get; set; }

        public XDocument GetXDocument()
        {
            // The first call parses XmlContent and stores the result, so later edits to XmlContent
            // go unseen; a null XmlContent makes Parse throw.
            return XDocument ?? (XDocument = XDocument.Parse(XmlContent, LoadOptions.None));
        }
    }

}
