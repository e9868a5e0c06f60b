using System;
using System.Windows;
using AppBaseNs.Interfaces;
using Tin.Core;

namespace AppBaseNs.UiServices
{
	public class WidgetProxy : ModelBase, IWidgetProxy
    {
        /// <summary>
        /// Starts true, so a new proxy shows before its first appearance update.
        /// </summary>
        private bool _visible = true;

        public WidgetsScreen Owner { get; }
        public IOverlayDocument Document { get; }
        public double AnchorDocumentX { get; set; }
        public double AnchorDocumentY { get; set; }

        public bool Visible
        {
            get => _visible;
            set => SetPropertyValue(ref _visible, value);
        }

        public WidgetProxy (WidgetsScreen owner, IOverlayDocument document)
        {
            ArgumentNullException.ThrowIfNull(owner);
            ArgumentNullException.ThrowIfNull(document);

            Owner = owner;
            Document = document;
        }

        // interface IWidgetProxy

        public void UpdateAppearance()
        {
            if (Document.LinkType == WidgetLinkType.ToDocumentPoint)
            {
                var documentScreenPoint = Owner.ToScreenCoords(new Point(AnchorDocumentX, AnchorDocumentY));

                Document.SetCanvasOffsetAsTopLeftByCenter(documentScreenPoint.X, documentScreenPoint.Y);

                // Document-anchored widgets hide when the owner's document scale is 0.35 or lower:
                // at 0.3 the widget is hidden, at 0.4 it is shown.
                Visible = Owner.Owner.DocumentScale > 0.35;
                return;
            }

            Visible = true;
        }

        public void UpdateAfterDesign(double canvasWidth, double canvasHeight)
        {
            if (Document.LinkType != WidgetLinkType.ToDocumentPoint)
            {
                return;
            }

            // Clamps the designed offset into the canvas first, so the anchor computed next comes
            // from the clamped position.
            Document.CoerceCanvasOffsetAsTopLeft(canvasWidth, canvasHeight);
            UpdateAnchorDocumenPoint();
        }

        public void UpdateAnchorDocumenPoint()
        {
            if (Document.LinkType != WidgetLinkType.ToDocumentPoint)
            {
                return;
            }

            var anchorDocumentPoint = Owner.CalculateDocumentPointForWidgetCenter(Document);
            AnchorDocumentX = anchorDocumentPoint.X;
            AnchorDocumentY = anchorDocumentPoint.Y;
        }

        public void ChangeLinkType(WidgetLinkType newLinkType)
        {
            if (Document.LinkType == newLinkType)
            {
                return;
            }

            // Read before LinkType is overwritten below.
            var isPreviousFixedToDocumentPoint = Document.LinkType == WidgetLinkType.ToDocumentPoint;

            if (newLinkType == WidgetLinkType.ToDocumentPoint &&
                !isPreviousFixedToDocumentPoint)
            {
                var anchorDocumentPoint = Owner.CalculateDocumentPointForWidgetCenter(Document);
                AnchorDocumentX = anchorDocumentPoint.X;
                AnchorDocumentY = anchorDocumentPoint.Y;
            }

            Document.LinkType = newLinkType;
            // Notifies the owner after the new link type is stored, so the owner sees the updated
            // value.
            Owner.OnItemLinkTypeChanged(this);
        }
    }
}
