/*
 * Manages side-panel items keyed by string ids: an item is added with a doc factory and a side,
 * then found, shown, toggled, hidden or removed by that id. PanelStateChangedEvent reports changes
 * with a bool and a string. The AddItemAs... methods take fewer arguments than AddItem.
 */
using AppBaseNs.InfrastructureNs;
using Caliburn.Micro;
using Belbeno.Oik.Utils.Services;


namespace AppBaseNs.Interfaces
{
    public interface ISidePanelManager
    {
        void Initialize();

        EventHandlerCollection<bool, string> PanelStateChangedEvent { get; }

        object PanelViewModel { get; }

        bool IsPanelOpened { get; }

        /// <summary>
        /// Only itemId, docFactory and side are required; the defaults are null flags, an empty
        /// caption and a zero margin type, with the document-child and dispose-on-hide options off.
        /// </summary>
        ISideItem AddItem(
            string itemId,
            IDocFactory docFactory,
            Sides side,
            SideItemFlags? flags = null,
            string caption = "",
            SideItemMarginType marginType = SideItemMarginType.Zero,
            bool isDocumentChild = false,
            bool isDisposeDocumentOnHide = false);

        ISideItem AddItemAsStaysOpenBottom(
            string itemId,
            IDocFactory docFactory,
            string caption);

        ISideItem AddItemAsStaysOpenRight(
            string itemId,
            IDocFactory docFactory,
            string caption,
            bool usesHeader = false);

        /// <summary>
        /// side is nullable and defaults to null, so the caller need not pick a side.
        /// </summary>
        ISideItem AddItemAsDocumentChild(
            string itemId,
            IDocFactory docFactory,
            Sides? side = null);

        void RemoveItem(string itemId);

        void CloseItems();

        ISideItem FindItem(string itemId);

        void TogglePanel(string itemId);

        void ShowPanel(string itemId);

        void HidePanel();

        /// <summary>
        /// Hides only the given side, whereas HidePanel() takes no side.
        /// </summary>
        void HidePanel(Sides side);

        void HideInstantPanel();

        string GetOpenedItemId();

        bool IsItemOpened(string itemId);

        void Dispose();

        /// <summary>
        /// SetSignalOfClearSpace, ClearSpaceIfSignaled and Clear take no arguments.
        /// </summary>
        void SetSignalOfClearSpace();
        void ClearSpaceIfSignaled();
        void Clear();
    }
}
