namespace AppBaseNs.Interfaces
{
    /// <summary>A widget placed over a canvas document, anchored to a point of it (UiServices/WidgetProxy).</summary>
    public interface IWidgetProxy
    {
        IOverlayDocument Document { get; }
        double AnchorDocumentX { get; set; }
        double AnchorDocumentY { get; set; }
        bool Visible { get; set; }
        void UpdateAppearance();
        void UpdateAfterDesign(double canvasWidth, double canvasHeight);
        void UpdateAnchorDocumenPoint();
        void ChangeLinkType(WidgetLinkType newLinkType);
    }

    /// <summary>The widgets laid over a canvas document.</summary>
    public interface IWidgetsScreen
    {
        bool IsDesignMode { get; set; }
        void ExitDesignModeWithSave();
    }
}
