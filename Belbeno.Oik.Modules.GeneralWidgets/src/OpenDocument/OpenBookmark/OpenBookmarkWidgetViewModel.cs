/*
 * A clickable tile opens one saved bookmark, a page from the data context's own or foreign page
 * collection; when no bookmark is bound, it toggles the bookmark list panel instead. The document
 * id is picked from GetDocIdChoices. CanChangeDocIdAsync checks that a new id is a Guid, looks it
 * up and stores the mapped BookmarkItem. Settings arrive through OnInitialize and through the
 * configuration provider's replace callback, and each of these paths, like every accepted id
 * change, recomputes the caption and tooltip. A main click runs the configured ClickCommand, the
 * alternate click runs the opposite one, and the context menu offers both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.Ui.Widgets;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenBookmark
{

    [Widget(FactoryId = FactoryIds.OpenBookmarkWidget,
        DocumentType = typeof(IOpenBookmarkWidget),
        FactoryName = "Закладка",
        GroupId = 15,
        OrderIx = 13,
        Glyph = '\uE675')]
    [ViewType(typeof(OpenBookmarkWidgetView))]
    [Export(typeof(IOpenBookmarkWidget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OpenBookmarkWidgetViewModel
        : ButtonBase, IOpenBookmarkWidget
    {
        #region Fields and properties

        private readonly IInfrastructure _infr;
        private readonly IShell _shell;

        public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.PickFromList;
        public override KeyInputMethod DocIdInputMethod => KeyInputMethod.ShelfTile;

        /// <summary>
        /// Null means no bookmark is bound; every open action then falls back to toggling the
        /// bookmark list panel.
        /// </summary>
        private BookmarkItem? _bookmark;
        public BookmarkItem? Bookmark
        {
            get => _bookmark;
            private set
            {
                if (Equals(_bookmark, value))
                    return;
                _bookmark = value;
                // IsBookmarkLinkReady is derived from Bookmark, so its change is raised alongside.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBookmarkLinkReady)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Bookmark)));
            }
        }

        private OpenDocumentWidgetSettings? _config;
        public OpenDocumentWidgetSettings? Config
        {
            get => _config;
            private set
            {
                if (Equals(_config, value))
                    return;
                _config = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Config)));
            }
        }

        private string? _configCaption;
        public string? ConfigCaption
        {
            get => _configCaption;
            private set
            {
                // The comparison is ordinal, so a caption that differs only in letter case still
                // counts as a change.
                if (string.Equals(_configCaption, value, StringComparison.Ordinal))
                    return;
                _configCaption = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfigCaption)));
            }
        }

        public bool IsBookmarkLinkReady => Bookmark != null;

        public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Single;

        public override Cursor Cursor => Cursors.Hand;

        #endregion

        [ImportingConstructor]
        public OpenBookmarkWidgetViewModel(
            IInfrastructure infr,
            IShell shell)
        {
            _infr = infr;
            _shell = shell;

            // The replace callback keeps Config current when settings are swapped after
            // construction and refreshes the caption at once. A new caption mode or custom text
            // therefore takes effect without rebinding the bookmark.
            AddConfigurationProvider<OpenDocumentWidgetSettings>(DataObjectEditMethod.ReadFromOptionsXml).SetOnReplaceInstance(
                (p, config, payload) =>
                {
                    Config = config;
                    UpdateCaptionAndTooltip();
                });

            Width = 40;
            Height = 40;
        }

        protected override void OnInitialize()
        {
            // Config may stay null here; UpdateCaptionAndTooltip treats a null Config like
            // CaptionMode None.
            Config = TryGetConfiguration<OpenDocumentWidgetSettings>(null);
            UpdateCaptionAndTooltip();
        }

        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            // An empty id unbinds the bookmark and is accepted, returning the tile to its
            // list-panel behaviour.
            if (newId.IsEmpty)
            {
                Bookmark = null;
                UpdateCaptionAndTooltip();
                return true;
            }

            // Bookmark ids are Guids. Any other key type is refused with a toast, and the current
            // bookmark is left unchanged.
            if (newId.Type != VarKeyType.Guid)
            {
                ShowToastError("Ошибка: некорректный идентификатор закладки");
                return false;
            }

            // The own collection is searched first and the foreign one only on a miss, so a Guid
            // present in both resolves to the own page.
            if (!_infr.DataContext.OwnPageCollection.TryGetValue(newId.GuidValue, out var page) &&
                !_infr.DataContext.ForeignPageCollection.TryGetValue(newId.GuidValue, out page))
            {
                ShowToastError("Ошибка: закладка не найдена в базе");
                return false;
            }

            // This line is reached only after a successful lookup, so page is set here.
            Bookmark = page.MapToEntity();
            UpdateCaptionAndTooltip();

            return true;
        }

        private void UpdateCaptionAndTooltip()
        {
            // Without a bookmark name, whatever the caption mode, the caption is cleared and the
            // tooltip offers to open the bookmark list.
            if (Bookmark?.Name == null)
            {
                ConfigCaption = "";
                ToolTip = "Открыть окно закладок";
                return;
            }

            // A null Config or an unlisted mode falls to the default and clears the caption.
            // Example: mode Custom with CustomCaption Plan gives ConfigCaption Plan and a tooltip
            // to open bookmark Plan. Mode Name uses the bookmark's own name instead.
            switch (Config?.CaptionMode)
            {
                case OpenDocumentWidgetCaptionMode.Name:
                    ConfigCaption = Bookmark?.Name;
                    break;
                case OpenDocumentWidgetCaptionMode.Custom:
                    // Config is non-null here because the switch matched a value read through
                    // Config?.
                    ConfigCaption = Config.CustomCaption;
                    break;
                case OpenDocumentWidgetCaptionMode.None:
                default:
                    ConfigCaption = "";
                    break;
            }

            // A blank caption, including whitespace-only custom text, falls back to the generic
            // list tooltip even though a bookmark is bound.
            ToolTip = string.IsNullOrWhiteSpace(ConfigCaption) ?
                "Открыть окно закладок" :
                "Открыть закладку \"" + ConfigCaption + "\"";
        }

        protected override void ExecuteCoreMain(object parameter)
        {
            // A null Config or any other ClickCommand value makes the main click do nothing.
            switch (Config?.ClickCommand)
            {
                case OpenDocumentWidgetCommand.OpenInNewTab:
                    OpenInNewTab();
                    break;
                case OpenDocumentWidgetCommand.OpenInThisTab:
                    OpenInThisTab();
                    break;
            }
        }

        protected override void ExecuteCoreAlt1(object parameter)
        {
            // Inverts the configured command, so for either setting the alternate click reaches
            // the tab target that the main click does not.
            switch (Config?.ClickCommand)
            {
                case OpenDocumentWidgetCommand.OpenInNewTab:
                    OpenInThisTab();
                    break;
                case OpenDocumentWidgetCommand.OpenInThisTab:
                    OpenInNewTab();
                    break;
            }
        }

        private void OpenInThisTab()
        {
            if (Bookmark is not null)
            {
                // Differs from OpenInNewTab only in passing the current tab's workspace holder
                // instead of null.
                _infr.BuildAndActivateWorkspaceAsync(_infr.Shell.CurrentTabWorkspaceHolder,
                    Bookmark.Id, Bookmark.XmlContent, Bookmark.Name, false);
            }
            else
                _shell.PopupManager.TogglePanel("BookmarkList");
        }

        private void OpenInNewTab()
        {
            if (Bookmark is not null)
            {
                _infr.BuildAndActivateWorkspaceAsync(null,
                    Bookmark.Id, Bookmark.XmlContent, Bookmark.Name, false);
            }
            else
                _shell.PopupManager.TogglePanel("BookmarkList");
        }

        public override void CollectContextMenu(CollectorContext context)
        {
            base.CollectContextMenu(context);
            // Both entries are added after the base items, whatever Config holds, so either target
            // can be reached even when ClickCommand is unset.
            context.EnsureWidgetItems().Add(new CommandItem()
            {
                DisplayName = "Открыть в текущей вкладке",
                Command = new RelayCommand(_ => OpenInThisTab())
            });
            context.EnsureWidgetItems().Add(new CommandItem()
            {
                DisplayName = "Открыть в новой вкладке",
                Command = new RelayCommand(_ => OpenInNewTab())
            });
        }
        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
        }
        public override IList<VarKeyPresentation> GetDocIdChoices()
        {
            // Own pages are listed before foreign ones. Each choice wraps the page key in a VarKey
            // and shows the page name, matching the Guid lookup in CanChangeDocIdAsync.
            return _infr.DataContext.OwnPageCollection
                .Concat(_infr.DataContext.ForeignPageCollection)
                .Select(b => new VarKeyPresentation(new VarKey(b.Key), b.Value.Name)).ToList();
        }
    }
}
