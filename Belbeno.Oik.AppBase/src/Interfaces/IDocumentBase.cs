/*
 * Defines the base contract that documents and overviews share, on top of the Caliburn.Micro
 * screen lifecycle. It covers identity through a runtime id, a factory id and an instance DocId,
 * plus owner and parent links. It also covers workspace and dialog-service lookup, customization,
 * XML serialization and final disposal. TryChangeDocIdAsync moves a page to another instance made
 * by the same factory, with an optional document context.
 */
using System;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.IO;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Базовая страница (документ или обзор)
    /// </summary>
    public interface IDocumentBase : IScreen, IHaveDisplayName, IActivate, IDeactivate, IGuardClose, IClose,
        INotifyPropertyChangedEx, IHaveStates, IAutoDiscover
    {
        //к какой инфраструктуре относится питающий ее workspace (главная или дополнительная)
        IInfrastructure Infrastructure { get; }

        /// <summary>
        /// Идентификатор времени выполнения
        /// </summary>
        int RuntimeId { get; }

        /// <summary>
        /// Фабричный идентификатор
        /// </summary>
        VarKey FactoryId { get; set; }

        DocumentRoles PotentialDocumentRoles { get; set; }
        Uri IconUri { get; set; }

        /// <summary>
        /// Идентификатор экземпляра
        /// </summary>
        VarKey DocId { get; set; }

        DocIdUsageFlags DocIdUsageFlags { get; }
        KeyInputMethod DocIdInputMethod { get; }

        string DocGroup { get; set; }

        /// <summary>
        /// HasDocId lets callers test for an instance id before they rely on DocId.
        /// </summary>
        bool HasDocId();


        string ViewContext { get; set; }
        bool UseViewLocatorAssistant { get; set; }
        object Tag { get; set; }

        //ID другого Document для которого открывается этот Document
        object Owner { get; set; }
        DocumentOwnerType OwnerType { get; }
        object Parent { get; }

        bool IsLoose();

        IWorkspaceHolder TryGetWorkspaceHolder();
        IWorkspace TryGetWorkspace();
        T TryGetWorkspace<T>() where T : class, IWorkspace;
        ICanvasWorkspace TryGetCanvasWorkspace();
        IDialogService GetRelevantDialogService(DialogPlace preferredPlace);
        IModalService GetModalService(DialogPlace preferredPlace);
        IGlobalModalService GetGlobalModalService();

        /// <summary>
        /// Both waits return tasks, so callers can await the view being loaded, or the page
        /// becoming active, instead of polling.
        /// </summary>
        Task WaitViewLoadedAsync();
        Task WaitIsActiveAsync();

        void OnLoadHook1();

        /// <summary>
        /// Customize and CustomizeAsync take the same four arguments. They give a synchronous and
        /// an awaitable form of the same customization step.
        /// </summary>
        void Customize(bool inLoading, DocumentCustomizationPoint point, VarKey docId,
            object documentContext);

        Task CustomizeAsync(bool inLoading, DocumentCustomizationPoint point, VarKey docId,
            object documentContext);

        void ApplyCustomSettings(object settings);

        /// <summary>
        /// Переход на другой документ созданный по той же фабрике
        /// </summary>
        /// <param name="newId"></param>
        /// <param name="documentContext">can be null</param>
        /// <returns></returns>
        Task<bool> TryChangeDocIdAsync(VarKey newId, object documentContext = null);

        void Serialize(System.Xml.XmlWriter writer, DocumentRole role,
            string addElementWithName = null);

        DocumentLoader.AdapterBase CreateLoaderAdapter(DocumentLoader loader);

        void RefreshView();

        bool EnsureCooked(IGlobalModalService modalService = null);
        /// <summary>
        /// InputAndAcceptDocIdAsync and EnsureCooked both take an optional global modal service
        /// that defaults to null.
        /// </summary>
        Task<bool> InputAndAcceptDocIdAsync(IGlobalModalService modalService = null);

        //additional
        void FinalDispose();
    }

    /// <summary>
    /// The new modifiers hide the read-only OwnerType and Parent of IDocumentBase behind settable
    /// versions. Code inside the assembly can assign them, while public callers can only read them.
    /// </summary>
    internal interface IDocumentBaseInternal : IDocumentBase, IScreen, IHaveDisplayName,            IActivate, IDeactivate, IGuardClose, IClose,
        INotifyPropertyChangedEx
    {
        new DocumentOwnerType OwnerType { get; set; }
        new object Parent { get; set; }
    }
}
