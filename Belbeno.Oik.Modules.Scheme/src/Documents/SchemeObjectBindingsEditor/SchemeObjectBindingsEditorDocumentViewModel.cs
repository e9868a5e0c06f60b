/*
 * Backs the bindings editor for one scheme object. It lists the object's current telemetry
 * bindings and lets the user add bindings from comma-separated addresses, or remove one binding or
 * all of them. Each add or remove goes to the database service, and errors or success are reported
 * as toasts on the scheme document. On success the document is asked to reload the bindings and
 * reopen the editor. SetSchemeDocument must be called before these actions, and SetObjectBindings
 * fixes the object that later additions and removals apply to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeObjectBindingsEditor
{
    [PartCreationPolicy(CreationPolicy.NonShared), Export(typeof(ISchemeObjectBindingsEditorDocument))]
    public sealed class SchemeObjectBindingsEditorDocumentViewModel : Document, ISchemeObjectBindingsEditorDocument
    {
        #region fields, properties

        private readonly IInfrastructure _infr;
        private ISchemeDocument _schemeDocument;

        /// <summary>
        /// Bound list of the object's current bindings, which RemoveAllBindings walks when
        /// deleting.
        /// </summary>
        public IObservableCollection<TmTechObjectBinding> Bindings { get; }

        /// <summary>
        /// Объект, привязки которого отображаются в данный момент
        /// </summary>
        public TmTechObject TmTechObject
        {
            get => _tmTechObject;
            private set
            {
                if (Equals(_tmTechObject, value)) return;
                _tmTechObject = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TmTechObject)));
            }
        }
        private TmTechObject _tmTechObject;

        /// <summary>
        /// Диалог добавления новых привязок видимый
        /// </summary>
        public bool AddDialogIsVisible
        {
            get => _addDialogIsVisible;
            set
            {
                if (_addDialogIsVisible == value) return;
                _addDialogIsVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AddDialogIsVisible)));
            }
        }
        private bool _addDialogIsVisible;

        /// <summary>
        /// Привязки для добавления в С/И
        /// </summary>
        public string AddBindingText
        {
            get => _addBindingText;
            set
            {
                if (string.Equals(_addBindingText, value, StringComparison.Ordinal)) return;
                _addBindingText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AddBindingText)));
            }
        }
        private string _addBindingText;

        /// <summary>
        /// Удалить все видимо
        /// </summary>
        public bool CanRemoveAllBindings => Bindings.Any();

        #endregion

        
        [ImportingConstructor]
        public SchemeObjectBindingsEditorDocumentViewModel(IInfrastructure infr)
        {
            _infr = infr;
            DisplayName = "Редактор привязок";
            Bindings = new BindableCollection<TmTechObjectBinding>();
        }

        public void SetSchemeDocument(ISchemeDocument document)
        {
            _schemeDocument = document;
        }

        public void SetObjectBindings(TmTechObject tob, IEnumerable<TmTechObjectBinding> bindings)
        {
            TmTechObject = tob;
            UpdateBindings(bindings);
        }

        public void UpdateBindings(IEnumerable<TmTechObjectBinding> bindings)
        {
            Bindings.Clear();
            if (bindings == null)
            {
                return;
            }
            Bindings.AddRange(bindings);

            // Refilling the list also clears and closes the add dialog.
            ResetAddDialog();
            // CanRemoveAllBindings is derived from the list and acts as Caliburn.Micro's
            // Can-prefixed guard for RemoveAllBindings. It is announced here because refilling the
            // list changes it.
            NotifyOfPropertyChange(() => CanRemoveAllBindings);
        }

        /// <summary>
        /// Unlike PasteNewBindingFromClipboard, this saves at once: the clipboard text goes through
        /// the same validation and save path as typed input.
        /// </summary>
        public void AddBindingsFromClipboard()
        {
            ResetAddDialog();
            AddBindingText = Clipboard.GetText();
            AddBinding();
        }

        public async void AddBinding()
        {
            // Empty or whitespace input just closes the dialog, with no error shown.
            if (string.IsNullOrWhiteSpace(AddBindingText))
            {
                AddDialogIsVisible = false;
                return;
            }
            var tmAddrs = new List<TmAddr>();
            // Input is split on commas only, so "a,b" yields two entries, and each is parsed as
            // given.
            foreach (var addr in AddBindingText.Split(','))
            {
                // && binds tighter than ||, so an entry is rejected if it fails to parse or if its
                // type is neither ST nor TR. Every entry is checked before any is saved, so one
                // bad address aborts the whole batch and leaves the text in the dialog.
                if (!TmAddr.TryParse(addr, out var tmAddr) || tmAddr.Type != TmType.ST && tmAddr.Type != TmType.TR)
                {
                    _schemeDocument.ShowToastError("Ошибка при добавлении привязок, некорретный ТМ-адрес: " + addr);
                    return;
                }
                tmAddrs.Add(tmAddr);
            }
            // The dialog is cleared only after validation passes, because the parsed addresses are
            // already held in tmAddrs.
            ResetAddDialog();
            // Addresses are saved one at a time. Stops at the first failure result from
            // AddTmTechObjectBinding.
            foreach (var tmAddr in tmAddrs)
            {
                // Each save targets the object set through SetObjectBindings.
                var isSuccess = await _infr.DbService.AddTmTechObjectBinding(TmTechObject, tmAddr);
                if (!isSuccess)
                {
                    _schemeDocument.ShowToastError("Системная ошибка при добавлении привязки: " + tmAddr);
                    return;
                }
            }
            // The document is asked to reload bindings and reopen the editor only after every
            // address has been saved.
            await _schemeDocument.UpdateBindingsAndReOpenEditor(TmTechObject);
            _schemeDocument.ShowToast("Привязки добавлены");
        }

        public async void RemoveBinding(TmTechObjectBinding binding)
        {
            // Nothing is deleted unless the modal confirmation returns true.
            var isConfiramtion = _infr.WindowModalService.Confirm("Подтвердите удаление привязки \"" + binding.TmTag.Name + "\"", "Удалить");
            if (!isConfiramtion) return;
            var isSuccess = await _infr.DbService.RemoveTmTechObjectBinding(binding);
            if (!isSuccess)
            {
                _schemeDocument.ShowToastError("Системная ошибка при удалении привязки");
                return;
            }
            await _schemeDocument.UpdateBindingsAndReOpenEditor(TmTechObject);
            _schemeDocument.ShowToast("Привязка удалена");
        }

        public async void RemoveAllBindings()
        {
            // The count check avoids asking for confirmation when there is nothing to delete.
            if (Bindings.Count == 0) return;
            var isConfiramtion = _infr.WindowModalService.Confirm("Подтвердите удаление всех привязок с элемента", "Удалить все привязки");
            if (!isConfiramtion) return;
            // Bindings are removed one at a time, and the loop stops at the first failed removal.
            // Deletions already made in this run are not undone here, and the list is not
            // reloaded.
            foreach (var binding in Bindings)
            {
                var isSuccess = await _infr.DbService.RemoveTmTechObjectBinding(binding);
                if (!isSuccess)
                {
                    _schemeDocument.ShowToastError("Системная ошибка при удалении привязки");
                    return;
                }
            }
            await _schemeDocument.UpdateBindingsAndReOpenEditor(TmTechObject);
            _schemeDocument.ShowToast("Привязки удалены");
        }

        /// <summary>
        /// Only fills the input text, and saving still waits for AddBinding.
        /// </summary>
        public void PasteNewBindingFromClipboard()
        {
            AddBindingText = Clipboard.GetText();
        }

        /// <summary>
        /// Clears the input and hides the dialog. It is called after every refill of the list and
        /// at the start of each add.
        /// </summary>
        private void ResetAddDialog()
        {
            AddBindingText = "";
            AddDialogIsVisible = false;
        }

        public void ToggleAddDialog()
        {
            AddDialogIsVisible = !AddDialogIsVisible;
        }
    }
}
