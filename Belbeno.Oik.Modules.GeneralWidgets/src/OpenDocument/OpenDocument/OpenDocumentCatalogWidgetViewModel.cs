/*
 * A square button widget that opens the document catalog in the shell. The catalog can be narrowed
 * to one document type taken from its settings. UpdateCaptionAndTooltip turns Config.DocType into
 * a catalog context whose auto-tag filter is the type's description, and it sets the tooltip. It
 * runs after OnInitialize and after every settings replacement. The main and alternate click
 * handlers both read Config.ClickCommand, but with opposite tab choices. The context menu offers
 * both tab choices whatever the setting is. Every open passes the current _catalogContext.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument;
[Export(typeof(IOpenDocumentCatalogWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[Widget(
    FactoryId = FactoryIds.OpenDocumentCatalogWidget,
    DocumentType = typeof(IOpenDocumentCatalogWidget),
    FactoryName = "Каталог док-тов",
    GroupId = 15u,
    OrderIx = 1,
    Glyph = '\ue900'
)]
[ViewType(typeof(OpenDocumentCatalogWidgetView))]
public sealed class OpenDocumentCatalogWidgetViewModel : ButtonBase, IOpenDocumentCatalogWidget
{
    private readonly IShell _shell;
    private OpenDocumentCatalogWidgetSettings? _config;
    /// <summary>
    /// This is null when DocType is Undefined. It is otherwise rebuilt on every update and passed
    /// as-is to both open methods.
    /// </summary>
    private DocumentCatalogContext? _catalogContext;

    public override TileType TileType => TileType.Single;
    public override Cursor Cursor => Cursors.Hand;

    public OpenDocumentCatalogWidgetSettings? Config
    {
        get => _config;
        private set
        {
            if (Equals(_config, value)) return;
            _config = value;
            OnPropertyChanged(() => Config);
        }
    }

    [ImportingConstructor]
    public OpenDocumentCatalogWidgetViewModel(IShell shell)
    {
        _shell = shell;

        Width = 40d;
        Height = 40d;

        AddConfigurationProvider<OpenDocumentCatalogWidgetSettings>(DataObjectEditMethod.View)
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
        Config = TryGetConfiguration<OpenDocumentCatalogWidgetSettings>();
        UpdateCaptionAndTooltip();
    }


    private void UpdateCaptionAndTooltip()
    {
        if (Config.DocType == DocumentType.Undefined)
        {
            _catalogContext = null;
            ToolTip = "Открыть каталог документов";
            return;
        }

        // The filter holds a single tag, the description of the configured type, so the catalog
        // context narrows to documents auto-tagged with that name.
        _catalogContext = new DocumentCatalogContext
        {
            FilterAutoTags = new[] { Config.DocType.GetDescription() }.ToList(),
        };

        ToolTip = $"Открыть каталог документов \"{Config.DocType.GetDescription()}\"";
    }

    #region Command and click

    protected override void ExecuteCoreMain(object? parameter)
    {
        // With a null Config or a command value not listed here, a main click does nothing.
        switch (Config?.ClickCommand)
        {
            case OpenDocumentCatalogWidgetCommand.OpenInNewTab:
                OpenInNewTab();
                return;
            case OpenDocumentCatalogWidgetCommand.OpenInThisTab:
                OpenInThisTab();
                return;
        }
    }

    protected override void ExecuteCoreAlt1(object? parameter)
    {
        // The alternate click does the opposite of the configured command, so the other tab mode
        // is always one gesture away.
        switch (Config?.ClickCommand)
        {
            case OpenDocumentCatalogWidgetCommand.OpenInNewTab:
                OpenInThisTab();
                return;
            case OpenDocumentCatalogWidgetCommand.OpenInThisTab:
                OpenInNewTab();
                return;
        }
    }

    private void OpenInThisTab()
    {
        _shell.OpenDocumentInThisTab(FindTargetWorkspaceHolder(), VarKeys.DocumentsCatalog, null, _catalogContext, false);
    }

    private void OpenInNewTab()
    {
        _shell.OpenDocumentInNewTab(VarKeys.DocumentsCatalog, null, _catalogContext, true, false);
    }

    #endregion

    public override void CollectContextMenu(CollectorContext context)
    {
        // The base items are collected first, and both open entries are appended to the widget
        // group regardless of ClickCommand.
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
}
