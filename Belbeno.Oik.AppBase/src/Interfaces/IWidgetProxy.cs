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

    /// <summary>Takes widgets dragged over a canvas document and dropped on it.</summary>
    public interface IWidgetsReceiver
    {
        void OnDragEnter(object sender, System.Windows.DragEventArgs e);
        void OnDragLeave(object sender, System.Windows.DragEventArgs e);
        void OnDragOver(object sender, System.Windows.DragEventArgs e);
        void OnDrop(object sender, System.Windows.DragEventArgs e);
    }

    /// <summary>The widgets laid over a canvas document.</summary>
    public interface IWidgetsScreen : IWidgetsReceiver
    {
        bool IsDesignMode { get; set; }
        void ExitDesignModeWithSave();
        void ExitDesignModeWithoutSave();
    }
}
