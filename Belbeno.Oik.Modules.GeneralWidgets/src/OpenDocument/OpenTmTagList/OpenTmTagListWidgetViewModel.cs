/*
 * Button widget that opens the user tag lists document, either plainly or focused on one list
 * chosen by its Guid key. CanChangeDocIdAsync checks a new key against the own and foreign lists
 * from the database service, stores the match as TmTagList, and then calls
 * UpdateCaptionAndTooltip, which rebuilds the caption, the tooltip and _listsContext. Config comes
 * from TryGetConfiguration in OnInitialize, or from the provider callback when the settings object
 * is replaced, and each time the caption is rebuilt. The main and alternate clicks both read
 * Config.ClickCommand and pick opposite tabs, while the context menu always offers both tabs.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmTagList;

/// <summary>
/// Кнопка открытия списков тегов
/// </summary>
[Widget(
    FactoryId = FactoryIds.OpenTmTagListWidget,
    DocumentType = typeof(IOpenTmTagListWidget),
    FactoryName = "Польз. список",
    OrderIx = 12,
    GroupId = 15,
    Glyph = '\U0000E613'
)]
[ViewType(typeof(OpenTmTagListWidgetView))]
[Export(typeof(IOpenTmTagListWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenTmTagListWidgetViewModel : ButtonBase, IOpenTmTagListWidget
{
    /// <inheritdoc />
    public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.Single;

    /// <inheritdoc />
    public override KeyInputMethod DocIdInputMethod => KeyInputMethod.SelectComboItem;

    /// <inheritdoc />
    public override TileType TileType => TileType.Single;

    /// <inheritdoc />
    public override Cursor Cursor => Cursors.Hand;

    /// <summary>
    /// When Config is null, the caption stays empty and both click handlers do nothing, although
    /// the context menu items still work.
    /// </summary>
    public OpenDocumentWidgetSettings Config { get => _config; private set => Set(ref _config, value); }
    private OpenDocumentWidgetSettings _config;

    public string ConfigCaption { get => _configCaption; private set => Set(ref _configCaption, value); }
    private string _configCaption;

    public TmTagList TmTagList
    {
        get => _tmTagList;
        private set
        {
            // IsTmTagListLinkReady is computed from TmTagList, so it is notified here only when
            // Set reports a change.
            if (Set(ref _tmTagList, value))
                NotifyOfPropertyChange(nameof(IsTmTagListLinkReady));
        }
    }
    private TmTagList _tmTagList;

    public bool IsTmTagListLinkReady => TmTagList is { };

    private readonly IInfrastructure _infr;
    private readonly IShell _shell;

    [ImportingConstructor]
    public OpenTmTagListWidgetViewModel(
        IInfrastructure infr,
        IShell shell)
    {
        _infr = infr;
        _shell = shell;

        // Добавить конфигурационные объекты
        AddConfigurationProvider<OpenDocumentWidgetSettings>(DataObjectEditMethod.ByElementDialog)
            .SetOnReplaceInstance((p, config, payload) =>
            {
                Config = config;
                UpdateCaptionAndTooltip();
            });

        Width = Height = 40;
    }

    /// <inheritdoc />
    protected override void OnInitialize()
    {
        // The configuration may be missing, and every reader of Config handles null with the ?.
        // operator.
        Config = TryGetConfiguration<OpenDocumentWidgetSettings>();
        UpdateCaptionAndTooltip();
    }

    /// <inheritdoc />
    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
    {
        // An empty key clears the bound list and is accepted, so later opens pass a null context
        // and open the lists document without a specific list.
        if (newId.IsEmpty)
        {
            TmTagList = null;
            UpdateCaptionAndTooltip();
            return true;
        }

        // Only Guid keys can name a list; other key types are refused with a toast and the current
        // list stays bound.
        if (newId.Type != VarKeyType.Guid)
        {
            ShowToastError("Ошибка: некорректный идентификатор списка");
            return false;
        }

        // All lists are fetched and matched by Id, so a list that is no longer in the database is
        // rejected rather than kept.
        var dbList = (await _infr.DbService.GetOwnAndForeignTmTagLists())
            .FirstOrDefault(l => l.Id == newId.GuidValue);
        if (dbList is null)
        {
            ShowToastError("Ошибка: список не найден в базе");
            return false;
        }

        // This must be set before UpdateCaptionAndTooltip, because the caption and _listsContext
        // are built from TmTagList.
        TmTagList = dbList.MapToEntity();

        UpdateCaptionAndTooltip();

        return true;
    }

    private void UpdateCaptionAndTooltip()
    {
        // With no list, or a list whose Name is null, the caption is empty, the tooltip is generic
        // and the context is null.
        if (TmTagList?.Name is not { } strTmTagList)
        {
            ConfigCaption = "";
            ToolTip = "Открыть пользовательские списки";
            _listsContext = null;
        }
        else
        {
            // For example, with CaptionMode Name and a list named "Pumps", the caption is "Pumps"
            // and the tooltip quotes it. With Custom and a blank CustomCaption, the generic
            // tooltip is used.
            switch (Config?.CaptionMode)
            {
                case OpenDocumentWidgetCaptionMode.Name:
                    ConfigCaption = TmTagList?.Name;
                    break;

                case OpenDocumentWidgetCaptionMode.Custom:
                    ConfigCaption = Config.CustomCaption;
                    break;

                default:
                    ConfigCaption = "";
                    break;
            }

            ToolTip = string.IsNullOrWhiteSpace(ConfigCaption)
                ? "Открыть пользовательские списки"
                : $"Открыть список \"{ConfigCaption}\"";

            // The context holds only the list Id and is passed unchanged to both open methods.
            _listsContext = new()
            {
                Id = TmTagList.Id,
            };
        }
    }

    /// <summary>
    /// This is rebuilt only in UpdateCaptionAndTooltip, so it follows the latest accepted doc id
    /// and the latest config.
    /// </summary>
    private TmTagListsContext _listsContext;

    /// <inheritdoc />
    protected override void ExecuteCoreMain(object parameter)
    {
        // A null or unmatched ClickCommand makes the main click do nothing.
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

    /// <inheritdoc />
    protected override void ExecuteCoreAlt1(object parameter)
    {
        // The alternate click inverts the configured command, so OpenInNewTab opens in this tab
        // and OpenInThisTab opens a new tab.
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
        _shell.OpenDocumentInThisTab(
            FindTargetWorkspaceHolder(),
            VarKeys.TmTagLists,
            null,
            _listsContext);
    }

    private void OpenInNewTab()
    {
        _shell.OpenDocumentInNewTab(
            VarKeys.TmTagLists,
            null,
            _listsContext,
            true);
    }

    /// <inheritdoc />
    public override void CollectContextMenu(CollectorContext context)
    {
        // The base items come first, and both open items are added whatever Config holds.
        base.CollectContextMenu(context);

        context.EnsureWidgetItems().Add(new CommandItem
        {
            DisplayName = "Открыть в текущей вкладке",
            Command = new RelayCommand(_ => OpenInThisTab()),
        });

        context.EnsureWidgetItems().Add(new CommandItem
        {
            DisplayName = "Открыть в новой вкладке",
            Command = new RelayCommand(_ => OpenInNewTab()),
        });
    }

    /// <inheritdoc />
    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context) { }

    /// <inheritdoc />
    public override async Task<IList<VarKeyPresentation>> GetDocIdChoicesAsync() => (await _infr.DbService.GetOwnAndForeignTmTagLists())
        .Select(list => new VarKeyPresentation(new VarKey(list.Id), list.Name)).ToList();
}
