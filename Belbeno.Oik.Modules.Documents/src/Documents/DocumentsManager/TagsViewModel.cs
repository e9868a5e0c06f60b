/*
 * View model for the tag panel of the documents catalog. It holds the add-tag form state
 * (visibility, name and top flag) and passes new tags to the owning DocumentsManagerViewModel.
 * Each setter returns early when the value is unchanged, so SetPropertyValue runs only on a real
 * change. On load, the view is handed this model so it can take focus requests.
 */
using System.Windows.Input;
using AppBaseNs.UiServices;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
    internal class TagsViewModel : InnerScreen
    {
        private bool _isAddDialogVisible;
        private string _newName;
        private bool _newIsTop;
        public DocumentsManagerViewModel Owner { get; }

        public bool IsAddDialogVisible
        {
            get => _isAddDialogVisible;
            set { if (_isAddDialogVisible == value) { return; } SetPropertyValue(ref _isAddDialogVisible, value); }
        }

        public string NewName
        {
            get => _newName;
            // An ordinal comparison means a change in letter case alone still counts as a change.
            set { if (string.Equals(_newName, value, System.StringComparison.Ordinal)) { return; } SetPropertyValue(ref _newName, value); }
        }

        public bool NewIsTop
        {
            get => _newIsTop;
            set { if (_newIsTop == value) { return; } SetPropertyValue(ref _newIsTop, value); }
        }

        public ICommand ToggleAddDialogCommand { get; }
        public ICommand AddItemCommand { get; }

        private void ToggleAddDialog()
        {
            IsAddDialogVisible = !IsAddDialogVisible;
            if (IsAddDialogVisible)
            {
                // Focus is set only when opening; View is null unless the attached view is a
                // TagsView.
                View?.SetFocusToNewNameTextBox();
            }
        }
        protected new TagsView View => base.View as TagsView;

        public TagsViewModel(DocumentsManagerViewModel owner)
        {
            Owner = owner;
            // Makes this screen use TagsView as its view.
            OverrideViewType(typeof(TagsView));

            ToggleAddDialogCommand = new RelayCommand(_ => { ToggleAddDialog(); });
            AddItemCommand = new RelayCommand(async _ =>
            {
                // NewName is cleared only after AddTag completes, and the dialog stays open for
                // another entry.
                await Owner.AddTag(_newName, _newIsTop);
                NewName = "";
            });
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            View?.OnModelLoaded(this);
        }
    }
}
