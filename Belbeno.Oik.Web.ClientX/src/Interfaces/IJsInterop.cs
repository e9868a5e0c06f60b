/*
 * Declares the browser functions the client calls: culture and theme setup, native alert, confirm
 * and prompt, clipboard, audio and file download. It also covers grid and canvas helpers, menu
 * toggling, new-tab opening and a spreadsheet's setup and teardown. Members returning Task must be
 * awaited; the others return their result directly.
 */
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

/// <summary>The browser functions the client calls (wwwroot/index.html defines them).</summary>
public interface IJsInterop
{
    string GetBrowserLanguage();
    void SetCulture(string cultureName);
    void SetKendoCulture(string cultureName);
    void Alert(string content);
    bool Confirm(string content);
    string Prompt(string content, string defaultValue = "");
    Task PlayAudioFile(string soundName);
    Task CopyToClipboard(string text);
    Task<string> PasteFromClipboard();
    void SaveContentAsFile(string filename, byte[] content);
    void SetTheme(SettingsTheme themeId);
    void SetGridFontFamily(SettingsGridFontFamily fontFamily);
    Task<decimal> GetGridRowAvgHeight(string gridId);
    void ToggleCanvasUnackedPhase(string id, bool isPhaseOn);
    void SetCanvasCursorClickable(string id);
    void ClearCanvasCursor(string id);
    /// <summary>
    /// Takes the pointer position as floats for the canvas element with this id.
    /// </summary>
    void EnsureCanvasTooltipPosition(string id, float x, float y);
    void ToggleMainMenu(bool isVisible);
    void OpenUriInNewBrowserTab(string uri);
    void OpenRemoteUrlInNewBrowserTab(string url);
    /// <summary>
    /// Paired with DestroySpreadsheet by the same element id.
    /// </summary>
    Task InitSpreadsheet(string id, byte[] fileBytes);
    Task DestroySpreadsheet(string id);
}
