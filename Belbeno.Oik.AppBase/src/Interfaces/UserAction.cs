namespace AppBaseNs.Interfaces
{
    /// <summary>What the user is doing while the shell closes or saves documents.</summary>
    public enum UserAction
    {
        None,
        CloseSinglePage,
    }

    /// <summary>Where a widget clicked in design mode stands.</summary>
    public enum WidgetPlace
    {
        CanvasWorkspace,
    }
}
