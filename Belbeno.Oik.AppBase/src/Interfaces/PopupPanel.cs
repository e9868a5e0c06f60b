/*
 * Contracts for a popup manager that registers items by string id with a document factory and
 * optional flags and caption. The manager shows, toggles and hides panels, also per side, and
 * reports which item is open. Each item can show its side document, and a popup panel exposes a
 * document and a close command.
 */
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IPopupManager
    {
        void Initialize();
        IPopupManagerItem AddItem(string itemId, IDocFactory docFactory, SideItemFlags? flags = null, string caption = "", bool isDisposeDocumentOnHide = false);
        void RemoveItem(string itemId);
        void CloseItems();
        IPopupManagerItem FindItem(string itemId);

        void TogglePanel(string itemId);
        void ShowPanel(string itemId);
        void HidePanel();
        void HidePanel(Sides side);
        string GetOpenedItemId();
        bool IsItemOpened(string itemId);

        void Dispose();

        void SetSignalOfClearSpace();
        void ClearSpaceIfSignaled();
        void Clear();
    }

    public interface IPopupManagerItem
    {
        IPopupManagerItem SetDisposeDocumentOnHide();

        bool CanShow();
        void Show();
        ISideDocument GetDocument();
    }

    public interface IPopupPanel
    {
        IDocumentBase Document { get; }
        ICommand CloseCommand { get; }
    }
}
