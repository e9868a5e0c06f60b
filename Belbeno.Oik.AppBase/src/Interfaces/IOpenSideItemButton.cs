/*
 * Button that targets a side panel manager and a side item id.
 */
namespace AppBaseNs.Interfaces
{
    public interface IOpenSideItemButton : IButton
    {
        ISidePanelManager TargetSidePanelManager { get; set; }

        string TargetSideItemId { get; set; }
    }
}
