/*
 * Marks an object that exposes a side panel manager.
 */
namespace AppBaseNs.Interfaces
{
    public interface IHaveSidePanelManager
    {
        ISidePanelManager SidePanelManager { get; }
    }
}
