/*
 * Defines the global modal service, which extends IModalService. It adds modal display of
 * documents, alerts, confirmations, save confirmations, and string, int and float prompts. It also
 * adds selection of items, documents, equipment, substations and VarKeys, overview dialogs, and a
 * property-grid object editor. Many dialogs come in two overloads: one takes an options object and
 * the other takes loose optional arguments. Every Try method returns bool and hands its value back
 * through out parameters.
 */
using Belbeno.Oik.Tm.Interfaces;
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace AppBaseNs.Interfaces
{
    //глобальный сервис, предоставляемый IServiceCenter-ом
    public interface IGlobalModalService : IModalService
    {
        /// <summary>
        /// ShowModal is generic over the document type, so exitCallback receives a bool along with
        /// the document typed as TDoc. prepareDialog receives the IDialogProxy.
        /// </summary>
        bool ShowModal<TDoc>(TDoc document, Action<bool, TDoc> exitCallback = null,
            Action<IDialogProxy> prepareDialog = null, Func<bool> onOk = null)
            where TDoc : class, IDocument;

        bool ShowModal<TDoc>(TDoc document, string title) where TDoc : class, IDocument;

        void Alert(AlertDialogOptions options);

        void Alert(string content, string okButtonContent = null);

        bool Confirm(ConfirmDialogOptions options);

        bool Confirm(string content = null, string okButtonContent = null);

        /// <summary>
        /// ConfirmWithExtraToggle returns the confirmation as its bool result and hands back the
        /// extra toggle separately through extraToggleResult.
        /// </summary>
        bool ConfirmWithExtraToggle(out bool extraToggleResult, ConfirmDialogOptions options);

        bool ConfirmWithExtraToggle(out bool extraToggleResult, string content = null,
            string extraToggleContent = null, string okButtonContent = null);

        ConfirmSaveDialogResult ConfirmSave(ConfirmSaveDialogOptions options);

        bool TryPrompt(out string result, PromptStringDialogOptions options);

        bool TryPrompt(out string result, string content = null, string okButtonContent = null,
            string defaultValue = null);

        bool TryPromptStrings(out string[] result, PromptStringsDialogOptions options);

        bool TryPromptStrings(out string[] result, string[] labels = null,
            string okButtonContent = null, string[] defaultValues = null);

        bool TryPromptInt(out int result, PromptIntDialogOptions options);

        bool TryPromptInt(out int result, string content = null,
            string okButtonContent = null, int defaultValue = 0, string unit = null);

        bool TryPromptFloat(out float result, PromptFloatDialogOptions options);

        bool TryPromptFloat(out float result,
            string content = null, string okButtonContent = null, float defaultValue = 0,
            int precision = 3, string unit = null);

        bool TrySelect(out int resultKey, SelectDialogOptions options);

        /// <summary>
        /// TrySelectDocument gives two outputs: the chosen id as a Guid, and a TobBindingType.
        /// </summary>
        bool TrySelectDocument(out Guid resultId, out TobBindingType resultBindingType,
            SelectDocumentOptions options);

        bool TrySelectCimEquipment(out Guid resultId, SelectCimEquipmentOptions options);

        bool TrySelectCimSubstation(out Guid resultId, SelectCimSubstationOptions options);

        bool TrySelectVarKey(out VarKeyPresentation resultItem, SelectVarKeyOptions options);

        /// <summary>
        /// The three ShowOverviewModal overloads open an overview in different ways. One uses
        /// options, one uses a global Guid with an optional document type, and one uses a factory
        /// id plus a DocId pair.
        /// </summary>
        void ShowOverviewModal(DocumentOverviewOptions options, Nullable<DialogOptions> dialogOptions = null);

        void ShowOverviewModal(Guid globalDocId, object documentContext = null, DocumentType docType = DocumentType.Undefined);

        void ShowOverviewModal(VarKey docFactoryId, VarKey docId, object documentContext = null);

        bool EditObjectModal(object dataObject, PropertyGridEditorOptions options, Nullable<DialogOptions> dialogOptions = null);
    }
}
