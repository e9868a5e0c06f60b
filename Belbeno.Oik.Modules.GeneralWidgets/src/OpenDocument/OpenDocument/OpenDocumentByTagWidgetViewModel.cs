/*
 * A square button widget that opens documents sharing a user-chosen tag. The tag arrives as the
 * widget's doc id, picked from the list that GetDocIdChoices builds. CanChangeDocIdAsync checks
 * that id, stores it as DocumentTag, queries the documents with that tag and rebuilds
 * DocumentsContextMenu with one entry per document. Each entry opens its document through
 * OpenDocumentCommand, which follows Config.ClickCommand at the moment of the click. Config comes
 * from OnInitialize or from the configuration provider's replace callback. Each change of Config
 * or the tag passes through UpdateCaptionAndTooltip, which recomputes ConfigCaption and ToolTip.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Caliburn.Micro;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Belbeno.Oik.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument;

[Export(typeof(IOpenDocumentByTagWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[Widget(
    FactoryId = FactoryIds.OpenDocumentByTagWidget,
    DocumentType = typeof(IOpenDocumentByTagWidget),
    FactoryName = "Документ по тегу",
    GroupId = 15u,
    OrderIx = 2,
    Glyph = '\ue900'
)]
[ViewType(typeof(OpenDocumentByTagWidgetView))]
public sealed class OpenDocumentByTagWidgetViewModel : ButtonBase, IOpenDocumentByTagWidget
{
    private readonly IInfrastructure _infr;
    private readonly IShell _shell;
    private string _documentTag;
    private OpenDocumentByTagWidgetSettings? _config;
    private string _configCaption;

    public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.ShowDocIdInParams;
    public override KeyInputMethod DocIdInputMethod => KeyInputMethod.ComboBoxOfTag;

    public override TileType TileType => TileType.Single;
    public override Cursor Cursor => Cursors.Hand;

    /// <summary>
    /// IsDocumentTagReady is derived from this value, so the setter raises a change notification
    /// for it as well as for the tag itself.
    /// </summary>
    public string DocumentTag
    {
        get => _documentTag;
        private set
        {
            if (string.Equals(_documentTag, value)) return;
            _documentTag = value;
            OnPropertyChanged(() => IsDocumentTagReady);
            OnPropertyChanged(() => DocumentTag);
        }
    }

    public OpenDocumentByTagWidgetSettings? Config
    {
        get => _config;
        private set
        {
            if (Equals(_config, value)) return;
            _config = value;
            OnPropertyChanged(() => Config);
        }
    }

    public string ConfigCaption
    {
        get => _configCaption;
        private set
        {
            if (string.Equals(_configCaption, value)) return;
            _configCaption = value;
            OnPropertyChanged(() => ConfigCaption);
        }
    }


    public bool IsDocumentTagReady => !string.IsNullOrWhiteSpace(DocumentTag);
    public IObservableCollection<ItemBase> DocumentsContextMenu { get; } = new BindableCollection<ItemBase>();


    [ImportingConstructor]
    public OpenDocumentByTagWidgetViewModel(
        IInfrastructure infr,
        IShell shell
    )
    {
        _infr = infr;
        _shell = shell;
        
        Width = 40d;
        Height = 40d;

        // Whenever the settings instance is replaced, this callback stores it and refreshes the
        // caption, so the UI follows edits without a reinitialisation.
        AddConfigurationProvider<OpenDocumentByTagWidgetSettings>(DataObjectEditMethod.View)
            .SetOnReplaceInstance((p, config, payload) => {
                Config = config;
                UpdateCaptionAndTooltip();
            });
    }

    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }

    protected override void OnInitialize()
    {
        // TryGetConfiguration may yield null, which is why the rest of the class reads Config
        // through null-conditional access.
        Config = TryGetConfiguration<OpenDocumentByTagWidgetSettings>();
        UpdateCaptionAndTooltip();
    }

    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
    {
        // An empty key means the tag was cleared: the old menu and tag are dropped and the change
        // is accepted.
        if (newId.IsEmpty)
        {
            DocumentsContextMenu.Clear();
            DocumentTag = null;
            UpdateCaptionAndTooltip();
            return true;
        }

        // Rejecting a non-string key returns false so the doc id is not changed, and DocumentTag
        // keeps its previous value.
        if (newId.Type != VarKeyType.String)
        {
            ShowToastError("Ошибка: некорректный тег");
            return false;
        }

        // The tag is set before the query is awaited, so the caption logic sees the new tag while
        // the menu still holds the old entries until the results arrive.
        DocumentTag = newId.AsString();

        var dbInfos = await _infr.DbService.FindDocumentsByTag(DocumentTag);
        DocumentsContextMenu.Clear();
        // Entries are sorted by document name. Each command captures that document's Id and
        // DocType, but the open mode is read only when the entry is clicked.
        DocumentsContextMenu.AddRange(dbInfos
            .OrderBy(dto => dto.Name)
            .Select(dto => new CommandItem
            {
                DisplayName = dto.Name,
                Command = new RelayCommand(_ => { OpenDocumentCommand(dto.Id, dto.DocType); }),
            })
        );

        UpdateCaptionAndTooltip();

        return true;
    }

    private void UpdateCaptionAndTooltip()
    {
        if (string.IsNullOrWhiteSpace(DocumentTag))
        {
            ConfigCaption = "";
            ToolTip = "Требуется выбрать тег документов виджета";
            return;
        }

        // If Config is null or CaptionMode is any other value, the caption stays empty. Example:
        // with tag "Report", Name mode gives the caption "Report", and the tooltip then names it
        // in quotes.
        switch (Config?.CaptionMode)
        {
            case OpenDocumentByTagCaptionMode.Name:
                ConfigCaption = DocumentTag;
                break;
            case OpenDocumentByTagCaptionMode.Custom:
                ConfigCaption = Config.CustomCaption;
                break;
            default:
                ConfigCaption = "";
                break;
        }

        // A Custom caption that is blank falls back to the generic tooltip, the same as having no
        // caption mode.
        ToolTip = string.IsNullOrWhiteSpace(ConfigCaption)
            ? $"Открыть документы"
            : $"Открыть документ по тегу \"{ConfigCaption}\"";
    }

    #region Document opening


    private void OpenInThisTab(Guid docId, DocumentType docType)
    {
        _shell.OpenDocumentInThisTab(FindTargetWorkspaceHolder(), docId, docType, null, false);
    }

    private void OpenInNewTab(Guid docId, DocumentType docType)
    {
        _shell.OpenDocumentInNewTab(docId, docType, null, false);
    }

    private void OpenWithGlobalDocId(Guid docId, DocumentType docType)
    {
        _shell.OpenDocumentWithGlobalDocId(docId, docType, null, null);
    }

    private void OpenOverviewGlobal(Guid docId, DocumentType docType)
    {
        _shell.OpenDocumentInOverview(GetGlobalModalService(), docId, docType, null, false);
    }

    #endregion

    private void OpenDocumentCommand(Guid docId, DocumentType docType)
    {
        // A null Config or an unlisted command value falls to the default, which opens the
        // document in a new tab.
        switch (Config?.ClickCommand)
        {
            case OpenDocumentWidgetCommand.OpenInThisTab:
                OpenInThisTab(docId, docType);
                return;
            case OpenDocumentWidgetCommand.OpenWithGlobalDocId:
                OpenWithGlobalDocId(docId, docType);
                return;
            case OpenDocumentWidgetCommand.OpenOverview:
                OpenOverviewGlobal(docId, docType);
                return;
            default:
                OpenInNewTab(docId, docType);
                return;
        }
    }

    public override IList<VarKeyPresentation> GetDocIdChoices()
    {
        // This call is synchronous. Each tag string becomes both the VarKey and its display text,
        // matching the string check in CanChangeDocIdAsync.
        return _infr.DbService.GetAllDocumentTagsForWidgetSync()
            .Select(tag => new VarKeyPresentation(new VarKey(tag), tag))
            .ToList();
    }
}
