/*
 * Defines the contract for one document page. It builds on the base page contract and adds display
 * names, content locking, dialog sizing and alignment, context menus, hot keys, tool collections,
 * toasts, modal-service lookup, and suspend and resume. The owning workspace comes back through
 * GetParents. The modal service that fits the document comes from GetRelevantModalService or
 * TryGetWorkspaceModalService. ApplyNormalDialogSize is paired with AfterApplyNormalDialogSize,
 * which is the signal sent after that sizing has changed the document's attributes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.IO;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Документ (есть уникальный идентификатор).
    /// </summary>
    public interface IDocument : IDocumentBase, IHaveDisplayName, IActivate, IDeactivate, IGuardClose,
        IClose, INotifyPropertyChangedEx, IOrderParentContextResources
    {
        EventHandlerCollection ContentLoadedEvent { get; }
        /// <summary>
        /// LockContent sets the state that IsContentLocked reports. No member here unlocks the
        /// content.
        /// </summary>
        bool IsContentLocked { get; }
        void LockContent();
        string DisplayBaseName { get; set; }
        string ShortDisplayName { get; }
        string FullDisplayName { get; }
        string GetFullDisplayName();
        string Description { get; set; }
        void NotifyOfDisplayPropertiesChange();
        bool IsEmptyClass { get; }

        bool IsOverview { get; }

        DocumentOwnerType GetEffectiveOwnerType();

        /// <summary>
        /// The workspace is returned through an out parameter rather than a return value, so
        /// callers must supply a variable to receive it.
        /// </summary>
        void GetParents(out IWorkspace workspace);

        bool ExecuteAfterViewLoad(EventHandler handler);

        bool DialogResult { get; }

        // ------------- dialog part ---------------

        ResizeMode ResizeMode { get; }

        double Height { get; set; }
        double Width { get; set; }
        HorizontalAlignment HorizontalAlignment { get; }
        VerticalAlignment VerticalAlignment { get; }

        void ApplyNormalDialogSize();
        void AfterApplyNormalDialogSize();//сигнал после ТОГО как сработал ApplyNormalDialogSize и изменились атрибуты документа

        DialogOptions GetDialogOptions();
        bool CanCloseBySystemUi();

        string GetToolCollectionKey();

        void CollectContextMenu(CollectorContext context);

        /// <summary>
        /// CollectHotKeys returns the whole list of presentations. FindHotKey looks up a single one
        /// by a key together with its modifier combination.
        /// </summary>
        IList<HotKeyPresentation> CollectHotKeys();
        void ResetHotKeys();
        HotKeyPresentation FindHotKey(Key key, ModifierKeys modifiers);

        bool IsSerializable { get; }

        Type SerializableContextType { get; }

        bool IsDisposeOnModalWindowClose { get; set; }

        void OnTestShowDialogBefore();
        void OnTestShowDialogAfter();

        void ShowToast(string content);
        void ShowToastError(string content);

        IModalService GetRelevantModalService();
        IWorkspaceModalService TryGetWorkspaceModalService();
        bool TryInitializeFocus();

        IList<ItemBase> CollectToolMenu();
        /// <summary>
        /// Each of the three tool lookups serves one host: the workspace bar, the overview, or a
        /// modal dialog.
        /// </summary>
        ICustomTools TryGetToolsForExportToWorkspaceBar();
        ICustomTools TryGetToolsForExportToOverview();
        ICustomTools TryGetToolsForModalDialog();

        bool IsSystemDocument { get; }

        void Suspend();
        void Resume();
    }


}
