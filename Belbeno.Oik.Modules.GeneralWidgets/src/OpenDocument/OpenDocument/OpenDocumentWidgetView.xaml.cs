/*
 * Implements a tile button widget that is bound to one stored document and opens it in a
 * configured way when clicked. A document key comes in through CanChangeDocIdAsync, which checks
 * it, loads the record from the database service and stores the mapped item in Document. Settings
 * come from the configuration provider, either at initialization or when the configuration
 * instance is replaced. Both paths end in UpdateCaptionAndTooltip, so caption and tooltip follow
 * whichever changed last. Clicks and context menu entries dispatch to the open wrappers, and the
 * tab commands fall back to the documents catalog when no document is set.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiBlocks.ContextMenuNs;

using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument;

[Widget(FactoryId = FactoryIds.OpenDocumentWidget, DocumentType = typeof(IOpenDocumentWidget), FactoryName = "Документ", GroupId = 15u, OrderIx = 3, Glyph = '\uE906')]
[ViewType(typeof(OpenDocumentWidgetView))]
[Export(typeof(IOpenDocumentWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenDocumentWidgetViewModel
    : ButtonBase,
        IOpenDocumentWidget
{
    #region Fields ...... 

    private readonly IInfrastructure _infr;
    private readonly IShell _shell;

    #endregion

    #region Elementary Props ...... 

    public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.PinningLocker;
    public override KeyInputMethod DocIdInputMethod => KeyInputMethod.DocumentPinning;

    public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Single;
    public override Cursor Cursor => Cursors.Hand;

    private DocumentItem? _document;
    /// <summary>
    /// Null until a Guid key is accepted and reset to null by an empty key; it decides whether the
    /// open wrappers target the document or the catalog fallback.
    /// </summary>
    public DocumentItem? Document
    {
        get => _document;
        private set
        {
            if (Equals(_document, value)) return;
            _document = value;
            // IsDocumentLinkReady is computed from Document and has no setter, so its change must
            // be announced here or bindings to it would go stale.
            OnPropertyChanged(nameof(IsDocumentLinkReady));
            OnPropertyChanged(nameof(Document));
        }
    }

    private OpenDocumentWidgetSettings? _config;
    public OpenDocumentWidgetSettings? Config
    {
        get => _config;
        private set
        {
            if (Equals(_config, value)) return;
            _config = value;
            OnPropertyChanged(nameof(Config));
        }
    }

    private string? _configCaption;
    public string? ConfigCaption
    {
        get => _configCaption;
        private set
        {
            if (string.Equals(_configCaption, value, System.StringComparison.Ordinal)) return;
            _configCaption = value;
            OnPropertyChanged(nameof(ConfigCaption));
        }
    }

    public bool IsDocumentLinkReady => Document != null;

    #endregion

    [ImportingConstructor]
    public OpenDocumentWidgetViewModel(IInfrastructure infr, IShell shell)
    {
        _infr = infr;
        _shell = shell;

        // Fixed 40 by 40 size, so the button is square.
        Width = 40d;
        Height = 40d;

        // Runs when the settings instance is replaced after construction, so the caption and
        // tooltip pick up the new CaptionMode and CustomCaption at once.
        _ = AddConfigurationProvider<OpenDocumentWidgetSettings>()
            .SetOnReplaceInstance((_, config, _) =>
            {
                Config = config;
                UpdateCaptionAndTooltip();
            });
    }

    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
        // Тут НЕ обращаемся к Config, так как он ещё null: Конфигурации не инициализированы, элементы не созданы.
        // Только навигация по дереву или по setterPath
    }

    #region Model Overrides ...... 

    protected override void OnInitialize()
    {
        // May leave Config null; every reader uses ?. and falls into the default branches in that
        // case.
        Config = TryGetConfiguration<OpenDocumentWidgetSettings>();
        UpdateCaptionAndTooltip();
    }

    /// <summary>
    /// True accepts the key, false rejects it; on both rejection paths Document keeps its previous
    /// value and an error toast is shown.
    /// </summary>
    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
    {
        if (newId.IsEmpty)
        {
            Document = null;
            UpdateCaptionAndTooltip();
            return true;
        }

        // Only Guid keys can name a stored document, so other key types are refused before any
        // database call.
        if (newId.Type != VarKeyType.Guid)
        {
            ShowToastError("Ошибка: некорректный идентификатор документа");
            return false;
        }

        var dto = await _infr.DbService.GetDocument(newId.GuidValue);
        // A null result means no document with that Guid exists.
        if (dto == null)
        {
            ShowToastError("Ошибка: документ не найден в базе");
            return false;
        }

        Document = dto.MapToEntity();
        UpdateCaptionAndTooltip();
        return true;
    }

    /// <summary>
    /// Example: a document named Report with CaptionMode Name gives caption Report and tooltip
    /// Открыть документ "Report"; with Custom and a blank CustomCaption the tooltip is just Открыть
    /// документ.
    /// </summary>
    private void UpdateCaptionAndTooltip()
    {
        // With no loaded name, a tab click opens the catalog, so the tooltip says that and the
        // caption is empty.
        if (Document?.Name is null)
        {
            ConfigCaption = "";
            ToolTip = "Открыть каталог документов";
        }
        else
        {
            switch (Config?.CaptionMode)
            {
                case OpenDocumentWidgetCaptionMode.Name:
                    ConfigCaption = Document?.Name;
                    break;

                case OpenDocumentWidgetCaptionMode.Custom:
                    ConfigCaption = Config.CustomCaption;
                    break;

                // Also reached when Config is null.
                default:
                    ConfigCaption = "";
                    break;
            }

            ToolTip = string.IsNullOrWhiteSpace(ConfigCaption)
            ? "Открыть документ"
            : $"Открыть документ \"{ConfigCaption}\"";
        }
    }

    /// <summary>
    /// Default shares the OpenInNewTab branch, so a null Config or an unlisted command opens in a
    /// new tab.
    /// </summary>
    protected override void ExecuteCoreMain(object? parameter)
    {
        switch (Config?.ClickCommand)
        {
            default:
            case OpenDocumentWidgetCommand.OpenInNewTab:
                OpenInNewTab();
                break;

            case OpenDocumentWidgetCommand.OpenInThisTab:
                OpenInThisTab();
                break;

            case OpenDocumentWidgetCommand.OpenWithGlobalDocId:
                OpenWithGlobalDocId();
                break;

            case OpenDocumentWidgetCommand.OpenOverview:
                _ = OpenOverview();
                break;
        }
    }

    /// <summary>
    /// The alternate click swaps the two tab commands relative to the main click and uses the
    /// global modal service for the overview; OpenWithGlobalDocId behaves the same in both.
    /// </summary>
    protected override void ExecuteCoreAlt1(object? parameter)
    {
        switch (Config?.ClickCommand)
        {
            default:
            case OpenDocumentWidgetCommand.OpenInNewTab:
                OpenInThisTab();
                break;

            case OpenDocumentWidgetCommand.OpenInThisTab:
                OpenInNewTab();
                break;

            case OpenDocumentWidgetCommand.OpenWithGlobalDocId:
                OpenWithGlobalDocId();
                break;

            case OpenDocumentWidgetCommand.OpenOverview:
                OpenOverviewGlobal();
                break;
        }
    }

    #endregion

    #region OpenDoc Wrappers ...... 

    private void OpenInThisTab()
    {
        if (Document != null)
        {
            _ = _shell.OpenDocumentInThisTab(FindTargetWorkspaceHolder(),
            Document.Id, Document.DocType, null);
        }
        // кнопка всегда открывает что-то, даже если IsDocumentLinkReady == false
        else
        {
            // Catalog fallback: the shell gets VarKeys.DocumentsCatalog with no document type.
            _shell.OpenDocumentInThisTab(FindTargetWorkspaceHolder(),
            VarKeys.DocumentsCatalog, null, null);
        }
    }

    private void OpenInNewTab()
    {
        if (Document != null)
        {
            _ = _shell.OpenDocumentInNewTab(
                Document.Id, Document.DocType, null);
        }
        // кнопка всегда открывает что-то, даже если IsDocumentLinkReady == false
        else
        {
            // Only the catalog fallback passes the extra true argument.
            _shell.OpenDocumentInNewTab(
                VarKeys.DocumentsCatalog, null, null, true);
        }
    }

    private void OpenWithGlobalDocId()
    {
        if (Document != null)
        {
            _ = _shell.OpenDocumentWithGlobalDocId(
            Document.Id, Document.DocType, null, null);
        }
        // Без значений оно взлетит, но не будет делать ничего осмысленного.
        // иначе кнопка всегда открывает что-то, даже если IsDocumentLinkReady == false
    }

    /// <summary>
    /// The callers in ExecuteCoreMain and the context menu discard the returned task, so they do
    /// not wait for it.
    /// </summary>
    private async Task OpenOverview()
    {
        if (Document != null)
        {
            // Shown through the modal service for DialogPlace.BlockOverlay, unlike
            // OpenOverviewGlobal, which uses the global one.
            _ = await _shell.OpenDocumentInOverview(GetModalService(DialogPlace.BlockOverlay),
                Document.Id, Document.DocType, null);
        }
        // Без значений оно взлетит, но не будет делать ничего осмысленного.
        // иначе кнопка всегда открывает что-то, даже если IsDocumentLinkReady == false
    }

    private void OpenOverviewGlobal()
    {
        if (Document != null)
        {
            _ = _shell.OpenDocumentInOverview(GetGlobalModalService(),
                Document.Id, Document.DocType, null);
        }
        // Без значений оно взлетит, но не будет делать ничего осмысленного.
        // иначе кнопка всегда открывает что-то, даже если IsDocumentLinkReady == false
    }
    #endregion

    #region Other Overrides .... 

    /// <summary>
    /// Base items come first; the tab and overview entries are always added, while the unique-tab
    /// entry only appears when a document is set, since OpenWithGlobalDocId does nothing otherwise.
    /// </summary>
    public override void CollectContextMenu(CollectorContext context)
    {
        base.CollectContextMenu(context);
        context.EnsureWidgetItems().Add(new CommandItem
        {
            DisplayName = "Открыть в текущей вкладке",
            Command = new RelayCommand(_ =>
            {
                OpenInThisTab();
            }),
        });

        context.EnsureWidgetItems().Add(new CommandItem
        {
            DisplayName = "Открыть в новой вкладке",
            Command = new RelayCommand(_ =>
            {
                OpenInNewTab();
            }),
        });

        // Checked when the menu is collected, so the entry reflects Document at that moment.
        if (Document != null)
        {
            context.EnsureWidgetItems().Add(new CommandItem
            {
                DisplayName = "Открыть в уникальной вкладке",
                Command = new RelayCommand(_ =>
                {
                    OpenWithGlobalDocId();
                }),
            });
        }

        context.EnsureWidgetItems().Add(new CommandItem
        {
            DisplayName = "Открыть во всплывающем окне",
            Command = new RelayCommand(_ =>
            {
                _ = OpenOverview();
            }),
        });
    }

    /// <summary>
    /// Builds the selectable keys from the whole document catalog, pairing each Guid key with the
    /// document name and its type as text; an empty catalog gives an empty list, not null.
    /// </summary>
    public override async Task<IList<VarKeyPresentation>?> GetDocIdChoicesAsync()
    {
        IReadOnlyCollection<DocumentDto> documents = await _infr.DbService.GetDocumentsCatalog();

        return [.. documents.Select(doc => new VarKeyPresentation(
                new VarKey(doc.Id),
                doc.Name,
                doc.DocType.ToString()))];
    }
    #endregion
}

/// <summary>
/// Логика взаимодействия для OpenDocumentWidgetView.xaml
/// </summary>
public partial class OpenDocumentWidgetView : UserControl
{
    public OpenDocumentWidgetView()
    {
        InitializeComponent();
    }
}
