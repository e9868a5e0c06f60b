/*
 * Holds a channel-to-RTU selection without loading any tree itself. The dictionary comes in
 * through SetSelection, is edited in a ChannelRtuTreeViewModel modal dialog opened by
 * ShowSelectionDialogCommand, and is read back through GetSelection. Every change goes through
 * SetSelectionCore, which keeps the stored dictionary, HasSelection and SelectionDigest in step
 * for binding. The attached view is held through a weak reference and announced with ViewAttached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Caliburn.Micro;

using Belbeno.Oik.Modules.Events.Dialogs;

using Tin.Core;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Events.Misc
{
    [ViewType(typeof(ChannelRtuSelectionView))]
    public class ChannelRtuSelectionLightViewModel : ModelBase, IViewAware
    {
        /// <summary>
        /// Keys are channel ids, and each value is a set of RTU ids within that channel. The field
        /// is null when nothing is selected.
        /// </summary>
        private Dictionary<int, HashSet<int>> _selection;
        private bool _hasSelection;
        private string _selectionDigest;
        /// <summary>
        /// A weak reference keeps the view model from holding the attached view alive. GetView
        /// returns null before AttachView is called and after the view has been collected.
        /// </summary>
        private WeakReference _viewReference = default!;

        public IInfrastructure Infr { get; }

        public bool HasSelection
        {
            get => _hasSelection;
            private set
            {
                if (_hasSelection == value)
                    return;

                SetPropertyValue(ref _hasSelection, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasSelection)));
            }
        }

        public string SelectionDigest
        {
            get => _selectionDigest;
            private set
            {
                if (string.Equals(_selectionDigest, value, StringComparison.Ordinal))
                    return;

                SetPropertyValue(ref _selectionDigest, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectionDigest)));
            }
        }

        public ICommand ShowSelectionDialogCommand { get; }

        #region AppBase

        public event EventHandler<ViewAttachedEventArgs> ViewAttached = (_, _) => { };

        #endregion AppBase

        public ChannelRtuSelectionLightViewModel(IInfrastructure infr)
        {
            Infr = infr;

            ShowSelectionDialogCommand = new RelayCommand(p => ShowSelectionDialog());
        }

        public void StartInitialization()
        {
            // Ничего не делаем, сразу показываем кнопку выбора
        }

        #region IViewAware

        void IViewAware.AttachView(object view, object? context)
        {
            _viewReference = new WeakReference(view);
            // The event reports the first non-generated view from the platform provider, which may
            // differ from the raw object stored in the weak reference.
            var v = PlatformProvider.Current.GetFirstNonGeneratedView(view);
            ViewAttached?.Invoke(this, new() { View = v, Context = context });
        }

        public object? GetView(object? context = null)
        {
            return _viewReference?.Target;
        }

        #endregion IViewAware

        public void SetSelection(Dictionary<int, HashSet<int>>? selection)
        {
            // An empty dictionary is treated like null, so HasSelection is true only when at least
            // one channel entry exists. For example, three channel keys give a digest showing 3.
            if (selection is { Count: > 0 })
            {
                var digest = $"Количество условий = {selection.Count}";
                SetSelectionCore(selection, digest);
            }
            else
            {
                SetSelectionCore(null, null);
            }
        }

        private void SetSelectionCore(Dictionary<int, HashSet<int>>? selection, string? digest)
        {
            _selection = selection;
            HasSelection = selection is { Count: > 0 };
            SelectionDigest = digest;
        }

        public Dictionary<int, HashSet<int>>? GetSelection()
        {
            return _selection;
        }

        public void ShowSelectionDialog()
        {
            var dialog = Infr.MakeDocumentByIoC<ChannelRtuTreeViewModel>();
            dialog.Width = 600;
            dialog.Height = 600;

            // The current selection is pushed into the new dialog first so that it opens with the
            // existing checks.
            dialog.SetSelection(_selection);
            Infr.WindowModalService.ShowModal(dialog);

            // After the modal call returns, the dialog's selection and digest always replace the
            // current state, whatever the user did in it.
            _selection = dialog.GetSelection(out string? digest);
            SetSelectionCore(_selection, digest);
        }
    }
}
