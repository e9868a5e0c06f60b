/*
 * Base for button-like widgets. It keeps the button's look (enabled, checked, glyph, icon, text
 * placement) in change-notifying properties and reads name, glyph and icon from the loader's root
 * attributes. It writes those attributes back only when the button has no factory id. Glyph and
 * icon are each held twice: the shown value, and the storage text or key it was made from, so
 * saving writes the source code rather than the converted char or resolved URI. When
 * HideSidePanelOnExecute is set, each command run is bracketed: before it, the side panel and
 * popup managers are signaled, and after it they clear space if signaled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Tin.Core;

namespace AppBaseNs.Ui.Widgets;

/// <summary>
/// Each key string maps to a view class; "button" and "overlay" share View4Button, while
/// "shellbutton", "baritem" and "tile" share View4ShellButton.
/// </summary>
[ViewType(typeof(View4Button))]
[ViewType(typeof(View4Button), "button")]
[ViewType(typeof(View4ShellButton), "shellbutton")]
[ViewType(typeof(View4MenuItem), "menuitem")]
[ViewType(typeof(View4MenuButton), "menubutton")]
[ViewType(typeof(View4ShellButton), "baritem")]
[ViewType(typeof(View4Button), "overlay")]
[ViewType(typeof(View4ShellButton), "tile")]
public abstract class ButtonBase : LightDocument, IButton
{
    /// <summary>
    /// Buttons start enabled; a glyph of 0 means no glyph, since IsGlyph tests against 0.
    /// </summary>
    bool _enabled = true;
    bool _checked;
    double _glyphFontSize = 16;
    Uri _iconUri;
    /// <summary>
    /// Text defaults to the right of the glyph or icon, and the glyph font size defaults to 16.
    /// </summary>
    Dock _textPlacement = Dock.Right;
    char _glyph;

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();

        // The name is cleared after base creation, so IsText stays false until a name is loaded or
        // set.
        DisplayName = null;
        BorderThickness = 0;
    }

    /// <summary>
    ///   включена ли кнопка
    /// </summary>
    public bool Enabled
    {
        get => _enabled;
        set =>  SetPropertyValue(ref _enabled, value, nameof(Enabled));
    }

    /// <summary>
    ///   состояние нажатости кнопки
    /// </summary>
    public bool Checked
    {
        get => _checked;
        set =>  SetPropertyValue(ref _checked, value, nameof(Checked));
    }
        
    /// <summary>
    ///   отображаемый глиф
    /// </summary>
    public char Glyph
    {
        get => _glyph;
        set => SetPropertyValue(ref _glyph, value, nameof(Glyph));
    }

    public double GlyphFontSize
    {
        get => _glyphFontSize;
        set => SetPropertyValue(ref _glyphFontSize, value, nameof(GlyphFontSize));
    }

    public Uri IconUri
    {
        get => _iconUri;
        set => SetPropertyValue(ref _iconUri, value, nameof(IconUri));
    }

    /// <summary>
    /// Holds the glyph code text exactly as given to ApplyGlyph; this, not the converted Glyph
    /// char, is what gets saved.
    /// </summary>
    public string StorageGlyphCodeText { get; set; }

    /// <summary>
    /// Holds the image key given to ApplyIconUri, which is saved even when it did not resolve to a
    /// URI.
    /// </summary>
    public VarKey StorageImageId { get; set; }

    public Dock TextPlacement
    {
        get => _textPlacement;
        set => SetPropertyValue(ref _textPlacement, value, nameof(TextPlacement));
    }

    /// <summary>
    ///   отображать ли текст
    /// </summary>
    public virtual bool IsText => !string.IsNullOrEmpty(DisplayName);

    /// <summary>
    ///   отображать ли глиф
    /// </summary>
    public virtual bool IsGlyph => _glyph != 0;

    /// <summary>
    ///   отображать ли иконку
    /// </summary>
    public virtual bool IsIcon => !IsGlyph && _iconUri != null;

    /// <summary>
    /// With toStorage false, the shown glyph changes but the saved code text stays as it was.
    /// </summary>
    public void ApplyGlyph(string glyphCodeText, bool toStorage = true)
    {
        if (toStorage)
            StorageGlyphCodeText = glyphCodeText;

        Glyph = GlyphChars.Text8ToChar(glyphCodeText);
    }

    public void ApplyIconUri(VarKey imageId, bool toStorage = true)
    {
        if (toStorage)
            StorageImageId = imageId;

        // An image id that does not resolve leaves the previous icon in place, although the
        // storage id may already have been replaced.
        var uri = CoreVars.ImageReferences.TryGetUri(imageId);
        if (uri == null) return;

        IconUri = uri;
    }

    public bool HideSidePanelOnExecute { get; set; }

    /// <summary>
    /// Before the command runs, space clearing is signaled; ExecuteAfter then clears it only if the
    /// signal is still set. The popup manager may be absent and is then skipped, while the side
    /// panel manager is called directly.
    /// </summary>
    protected override void ExecuteBefore(int commandIndex, object parameter)
    {
        if (HideSidePanelOnExecute)
        {
            FindTargetSidePanelManager().SetSignalOfClearSpace();
            FindTargetPopupManager()?.SetSignalOfClearSpace();
        }
    }

    protected override void ExecuteAfter(int commandIndex, object parameter)
    {
        if (HideSidePanelOnExecute)
        {
            FindTargetSidePanelManager().ClearSpaceIfSignaled();
            FindTargetPopupManager()?.ClearSpaceIfSignaled();
        }
    }

    protected virtual IWorkspaceHolder FindTargetWorkspaceHolder()
    {
        // The search starts from Owner and falls back to Parent when there is no owner; subclasses
        // can override it to supply a fixed holder.
        return CoreUtils.FindWorkspaceHolder(Owner ?? Parent);
    }

    protected IWorkspace FindTargetWorkspace()
    {
        return FindTargetWorkspaceHolder()?.Workspace;
    }

    protected virtual ISidePanelManager FindTargetSidePanelManager()
    {
        return CoreUtils.FindSidePanelManager(Owner ?? Parent);
    }

    protected virtual IPopupManager FindTargetPopupManager()
    {
        return Infrastructure.Shell.PopupManager;
    }

    protected virtual IGlobalModalService FindModalService()
    {
        return Infrastructure.WindowModalService;
    }

    protected override void FillDataByLoaderOnRootAttribute(System.Xml.Linq.XAttribute attribute)
    {
        // Glyph goes through ApplyGlyph and Icon through ApplyIconUri with storage on, so loaded
        // values are also the ones saved again; unknown names go to the base loader.
        switch (attribute.Name.LocalName)
        {
            case nameof(DisplayName):
                DisplayName = attribute.Value;
                break;
            case nameof(Glyph):
                ApplyGlyph(attribute.Value);
                break;
            case "Icon":
                ApplyIconUri(VarKey.Deserialize(attribute.Value));
                break;
            default:
                base.FillDataByLoaderOnRootAttribute(attribute);
                break;
        }
    }

    protected override Serializer CreateSerializer(DocumentRole role) => new ButtonSerializer(this, role);

    /// <summary>
    /// Writes back the root attributes the loader read, so a saved button (a bar of the saved
    /// environment) loads again the same.
    /// </summary>
    protected virtual void WriteLoaderAttributes(System.Xml.XmlWriter writer)
    {
        writer.WriteAttributeStringIf(nameof(DisplayName), DisplayName);
        writer.WriteAttributeStringIf(nameof(Glyph), StorageGlyphCodeText);
        writer.WriteAttributeStringIf("Icon", StorageImageId?.SerializeToString());
    }

    /// <summary>A button made by a factory takes its look from the factory; one made by its contract, from these attributes.</summary>
    private sealed class ButtonSerializer : Serializer
    {
        public ButtonSerializer(ButtonBase button, DocumentRole role) : base(button, role) { }

        protected override void WriteRootAttributes()
        {
            base.WriteRootAttributes();
            // Only buttons without a factory id write their name, glyph and icon.
            if (VarKey.IsNull(Doc.FactoryId))
                ((ButtonBase)Doc).WriteLoaderAttributes(Writer);
        }
    }
}
