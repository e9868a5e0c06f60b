namespace AppBaseNs.Interfaces
{
    /// <summary>A widgets receiver that also takes a widget by its factory id (not dragged).</summary>
    public interface IWidgetsReceiverEx
    {
        void AddWidget(VarKey widgetFactoryId);
    }
}
