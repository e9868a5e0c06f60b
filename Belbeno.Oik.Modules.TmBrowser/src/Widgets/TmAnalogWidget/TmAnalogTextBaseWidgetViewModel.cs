/*
 * Shared base for analog text widgets. It turns TmAnalogTextWidgetSettings into bindable caption
 * flags and a font size. Config is loaded in OnInitialize and replaced whenever the dialog-edited
 * configuration provider swaps in a new settings instance. Both paths call UpdateConfigProperties,
 * which subclasses override to remap values.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Data;
using Belbeno.Oik.Tm.Interfaces;
using System.Windows;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public abstract class TmAnalogTextBaseWidgetViewModel : TmAnalogBaseWidgetViewModel
{
    private bool isCaptionName;
    private bool isCaptionCustom;
    private int fontSize;


    /// <summary>
    /// ConfigHasCaption is computed from both flags, so each flag setter also raises a notification
    /// for it.
    /// </summary>
    public bool ConfigIsCaptionName
    {
        get => isCaptionName;
        private set
        {
            if (isCaptionName == value) return;
            isCaptionName = value;
            OnPropertyChanged(nameof(ConfigHasCaption));
            OnPropertyChanged(nameof(ConfigIsCaptionName));
        }
    }

    public bool ConfigIsCaptionCustom
    {
        get => isCaptionCustom;
        private set
        {
            if (isCaptionCustom == value) return;
            isCaptionCustom = value;
            OnPropertyChanged(nameof(ConfigHasCaption));
            OnPropertyChanged(nameof(ConfigIsCaptionCustom));
        }
    }

    public bool ConfigHasCaption => ConfigIsCaptionName || ConfigIsCaptionCustom;

    /// <summary>
    /// The setter is protected so subclasses can apply their own font mapping after the base one.
    /// </summary>
    public int ConfigFontSize
    {
        get => fontSize;
        protected set
        {
            if (fontSize == value) return;
            fontSize = value;
            OnPropertyChanged(nameof(ConfigFontSize));
        }
    }

    [ImportingConstructor]
    protected TmAnalogTextBaseWidgetViewModel(IOikDataApi api) : base(api)
    {
        // When the provider replaces the settings object, the new instance becomes Config and all
        // derived properties are recomputed at once.
        AddConfigurationProvider<TmAnalogTextWidgetSettings>(DataObjectEditMethod.Dialog)
            .SetOnReplaceInstance((p, config, _) =>
            {
                Config = config;
                UpdateConfigProperties();
            });
    }

    protected override void OnInitialize()
    {
        // If no usable settings are found, the update below reads them as null: both caption flags
        // become false and the font size becomes 12.
        Config = TryGetConfiguration<TmAnalogTextWidgetSettings>();
        UpdateConfigProperties();
    }

    protected override void UpdateConfigProperties()
    {
        // The base call comes first so the inherited config-derived properties refresh before
        // these.
        base.UpdateConfigProperties();
        var s = Config as TmAnalogTextWidgetSettings;
        ConfigIsCaptionName   = s?.CaptionMode == TmTagWidgetCaptionMode.Name;
        ConfigIsCaptionCustom = s?.CaptionMode == TmTagWidgetCaptionMode.Custom;
        // Example: Small gives 10, Large gives 18, and an unset or null FontSize falls to 12.
        ConfigFontSize = s?.FontSize switch
        {
            TmTagWidgetFontSize.Large  => 18,
            TmTagWidgetFontSize.Medium => 14,
            TmTagWidgetFontSize.Small  => 10,
            _ => 12
        };
    }
}
