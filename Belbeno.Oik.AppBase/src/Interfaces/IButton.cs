/*
 * Button widget with display, glyph and icon state. ApplyGlyph takes glyph code text and
 * ApplyIconUri takes an image VarKey, rather than a char or a Uri, and both have a toStorage flag
 * that defaults to true and sits alongside the Storage properties.
 */
namespace AppBaseNs.Interfaces
{
    public interface IButton : IAllTargetsWidget
    {
        bool Visible { get; set; }
        bool Enabled { get; set; }
        bool Checked { get; set; }
        bool HideSidePanelOnExecute { get; set; }
        string DisplayName { get; set; }
        string ToolTip { get; set; }
        char Glyph { get; set; }
        double GlyphFontSize { get; set; }
        System.Uri? IconUri { get; set; }
        System.Windows.Controls.Dock TextPlacement { get; set; }
        string StorageGlyphCodeText { get; set; }
        VarKey StorageImageId { get; set; }

        void ApplyGlyph(string glyphCodeText, bool toStorage = true);
        void ApplyIconUri(VarKey imageId, bool toStorage = true);
    }
}
