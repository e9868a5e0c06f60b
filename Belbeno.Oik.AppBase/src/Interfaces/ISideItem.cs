/*
 * Side-panel entry that can be checked with CanShow, shown, asked for its document, and watched
 * through a bool state event.
 */
using System.Windows;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    public interface ISideItem
    {
        /// <summary>
        /// Returns an ISideItem, so the call can be chained onto the item returned by
        /// ISidePanelManager.AddItem.
        /// </summary>
        ISideItem SetDisposeDocumentOnHide();
        
        EventHandlerCollection<bool, object> StateChangedEvent { get; }
        
        bool CanShow();
        
        void Show();
        
        ISideDocument GetDocument();
    }
}
