/*
 * Serves as a small 40×40 tile that opens the map document, keeping a MapWidgetSettings
 * configuration and a caption taken from it. The config is read once in OnInitialize and replaced
 * later through the configuration provider's callback. Each time it changes, UpdateProperties
 * recomputes Caption. When the map opens, PrepareTargetDocumentContext turns the config's zoom and
 * centre into a MapContext. The context menu can copy the current tab's map view back into the
 * config and apply it through the same provider.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenMap;

[Widget(FactoryId = FactoryIds.OpenMapWidget, DocumentType = typeof(IOpenMapWidget), FactoryName = "Карта", Glyph = '\uE700', GroupId = 15u, OrderIx = 11)]
[ViewType(typeof(OpenMapWidgetView))]
[Export(typeof(IOpenMapWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenMapWidgetViewModel : OpenDocumentButton, IOpenMapWidget
{
    private readonly IInfrastructure _infr;
    private readonly IShell _shell;

    public override TileType TileType => TileType.Small;

    private MapWidgetSettings? _config;
    public MapWidgetSettings? Config
    {
        get => this._config;
        private set
        {
            // The static object.Equals handles nulls on either side, and assigning an equal
            // instance raises no notification.
            if (Equals(this._config, value))
            {
                return;
            }

            this._config = value;
            this.OnPropertyChanged(nameof(Config));
        }
    }


    private string? _caption;
    public string? Caption
    {
        get => this._caption;
        private set
        {
            if (string.Equals(this._caption, value, StringComparison.Ordinal))
            {
                return;
            }

            this._caption = value;
            // IsCaption has no backing field and is computed from Caption, so it must be announced
            // whenever Caption changes.
            this.OnPropertyChanged(nameof(IsCaption));
            this.OnPropertyChanged(nameof(Caption));
        }
    }
    public bool IsCaption => !string.IsNullOrEmpty(Caption);


    [ImportingConstructor]
    public OpenMapWidgetViewModel(IInfrastructure infr, IShell shell)
    {
        this._infr = infr;
        this._shell = shell;

        this.OverrideCommandTargets(VarKeys.Map);

        this.Width = 40d;
        this.Height = 40d;

        var provider = this.AddConfigurationProvider<MapWidgetSettings>(DataObjectEditMethod.Static);

        // Runs when the provider swaps in a new settings instance, so edits made through the
        // widget editor reach Config and Caption.
        provider.SetOnReplaceInstance((_, config, _) =>
        {
            this.Config = config;
            this.UpdateProperties();
        });
    }


    protected override void SerializeTestHook(IConfigurationProvider provider)
    {
    }

    protected override void OnInitialize()
    {
        // The config may be null here; Caption then becomes null and IsCaption false.
        this.Config = this.TryGetConfiguration<MapWidgetSettings>();
        this.UpdateProperties();
    }

    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }

    protected override void PrepareGroupsStepOfClickAction(WidgetEditorModelBuildingContext context)
    {
    }

    protected override object? PrepareTargetDocumentContext()
    {
        MapWidgetSettings? config = this.Config;
        // Without settings no context is built, and null is returned rather than a context with
        // default zoom and centre.
        if (config is null)
        {
            return null;
        }

        // For example, Zoom 10, Longitude 37.6 and Latitude 55.7 give a MapContext with Zoom 10,
        // CenterLongitude 37.6 and CenterLatitude 55.7.
        return new MapContext
        {
            Zoom = config.Zoom,
            CenterLongitude = config.Longitude,
            CenterLatitude = config.Latitude
        };
    }

    private void UpdateProperties()
    {
        this.Caption = this.Config?.CustomCaption;
    }

    public override void CollectContextMenu(CollectorContext context)
    {
        base.CollectContextMenu(context);

        // The extra item appears only when the active tab is a canvas workspace whose Bed
        // implements IMapSettingsAware; otherwise the menu keeps just the base items.
        if (this._shell.CurrentTabWorkspace is not ICanvasWorkspace { Bed: IMapSettingsAware mapViewAware })
        {
            return;
        }

        // The map state is read while the menu is built, so the command applies the view as it was
        // when the menu opened.
        MapContext mapSettings = mapViewAware.GetMapSettings();

        var items = context.EnsureWidgetItems();
        items.Add(new CommandItem
        {
            DisplayName = "Присвоить виджету параметры карты из текущей вкладки",
            Command = new RelayCommand(_ =>
            {
                // The existing config is changed in place and then handed to ApplyAfterEdit; the
                // command does nothing if either the config or the provider is missing.
                MapWidgetSettings? config = this.Config;
                if (config is null)
                { return; }

                IConfigurationProvider? provider = this.TryGetConfigurationProvider<MapWidgetSettings>();
                if (provider is null)
                { return; }

                config.Longitude = mapSettings.CenterLongitude;
                config.Latitude = mapSettings.CenterLatitude;
                config.Zoom = mapSettings.Zoom;

                provider.ApplyAfterEdit(config);
            })
        });
    }
}
