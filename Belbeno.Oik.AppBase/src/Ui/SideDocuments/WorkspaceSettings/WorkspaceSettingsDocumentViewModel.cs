/*
 * Lets the user view and edit the name, description and short-name kind of the shell's current tab
 * workspace. On activation it copies those values into its own fields and subscribes to tab
 * changes, so each switch reloads them and drops any edits not yet applied. Deactivation
 * unsubscribes and forgets the workspace. Edits stay in this view model until ApplyCommand writes
 * them to the workspace and asks it to refresh its display properties.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SideDocuments.WorkspaceSettings
{
    /// <summary>
    /// The properties of the current tab's page that its serializer saves: name, description and
    /// the kind of its short name. A change reaches the page only through ApplyCommand.
    /// </summary>
    [SideDocument(FactoryId = FactoryIds.WorkspaceSettings, Sides = Sides.Right,
        FactoryName = "Свойства страницы", DocumentType = typeof(IWorkspaceSettingsDocument))]
    [Export(typeof(IWorkspaceSettingsDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WorkspaceSettingsDocumentViewModel : Document, IWorkspaceSettingsDocument
    {
        private IWorkspace _currentWorkspace;
        private string _workspaceName;
        private string _description;
        private DisplayNameType _displayNameType;

        public WorkspaceSettingsDocumentViewModel()
        {
            // The can-execute check keeps Apply from running without a workspace, as before
            // activation, after deactivation or when no tab is current.
            ApplyCommand = new RelayCommand(_ => Apply(), _ => _currentWorkspace != null);
        }

        public string WorkspaceName
        {
            get => _workspaceName;
            set => SetPropertyValue(ref _workspaceName, value);
        }

        public string Description
        {
            get => _description;
            set => SetPropertyValue(ref _description, value);
        }

        public DisplayNameType DisplayNameType
        {
            get => _displayNameType;
            set => SetPropertyValue(ref _displayNameType, value);
        }

        public IReadOnlyList<KeyValuePair<DisplayNameType, string>> DisplayNameTypes { get; } =
        [
            new(DisplayNameType.Identity, "Имя страницы"),
            new(DisplayNameType.IdentityAndContent, "Имя страницы и содержимое"),
            new(DisplayNameType.Content, "Содержимое"),
        ];

        public ICommand ApplyCommand { get; }

        public override string GetFullDisplayName() => "Свойства страницы";

        protected override string GetShortDisplayName() => "Свойства страницы";

        protected override void OnActivate()
        {
            base.OnActivate();

            // The panel follows the active tab while it is shown; the handler goes in OnDeactivate.
            RegisterCurrentWorkspace(Infrastructure.Shell.CurrentTabWorkspace);
            Infrastructure.Shell.CurrentTabWorkspaceChangedEvent.AddHandler(OnCurrentTabWorkspaceChanged);
        }

        protected override void OnDeactivate(bool close)
        {
            // The handler is removed before the workspace is cleared, so a later tab change cannot
            // register a workspace again while the panel is inactive.
            Infrastructure.Shell.CurrentTabWorkspaceChangedEvent.RemoveHandler(OnCurrentTabWorkspaceChanged);
            // With the reference gone, ApplyCommand is disabled until the next activation, though
            // the fields keep their last values.
            _currentWorkspace = null;

            base.OnDeactivate(close);
        }

        private void OnCurrentTabWorkspaceChanged(IWorkspace workspace, object dummy)
        {
            RegisterCurrentWorkspace(workspace);
        }

        private void RegisterCurrentWorkspace(IWorkspace workspace)
        {
            _currentWorkspace = workspace;
            WorkspaceName = workspace?.WorkspaceName;
            Description = workspace?.Description;
            // With no current tab the workspace is null, so the name and description become null
            // and the kind falls back to Content.
            DisplayNameType = workspace?.ShortDisplayNameType ?? DisplayNameType.Content;
        }

        /// <summary>
        /// An empty name is stored as none, so the page falls back to its runtime number and the
        /// serializer leaves the element out.
        /// </summary>
        private void Apply()
        {
            _currentWorkspace.WorkspaceName = string.IsNullOrWhiteSpace(_workspaceName) ? null : _workspaceName;
            _currentWorkspace.Description = string.IsNullOrWhiteSpace(_description) ? null : _description;
            _currentWorkspace.ShortDisplayNameType = _displayNameType;
            // This runs after all three assignments, so the page refreshes its display once, with
            // every new value already set.
            _currentWorkspace.NotifyOfDisplayPropertiesChange();
        }
    }
}
