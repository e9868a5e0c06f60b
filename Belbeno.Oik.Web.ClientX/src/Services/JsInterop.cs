/*
 * Bridges Blazor components to browser JavaScript functions by name through the injected
 * IJSRuntime. Most calls cast the runtime to IJSInProcessRuntime and run synchronously, which only
 * works when the app runs in-process, as in Blazor WebAssembly; elsewhere the cast throws
 * InvalidCastException. Clipboard, audio, grid measuring and spreadsheet calls use the
 * asynchronous runtime and return tasks. The NavigationManager is used only to turn app-relative
 * paths into full addresses for new tabs.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Belbeno.Oik.Web.ClientX.Services;

public class JsInterop(IJSRuntime js, NavigationManager navigationManager) : IJsInterop
{
    private readonly IJSRuntime _js = js;
    private readonly NavigationManager _navigationManager = navigationManager;

    #region Localization

    public string GetBrowserLanguage()
    {
        return ((IJSInProcessRuntime)_js).Invoke<string>("GetBrowserLanguage");
    }

    public void SetCulture(string cultureName)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("SetCulture", cultureName);
    }

    public void SetKendoCulture(string cultureName)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("SetKendoCulture", cultureName);
    }

    #endregion

    #region Dialogs

    public void Alert(string content)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("alert", content);
    }

    public bool Confirm(string content)
    {
        // Calls the browser's built-in window.confirm, which blocks until the user answers; true
        // means the user chose OK.
        return ((IJSInProcessRuntime)_js).Invoke<bool>("confirm", content);
    }

    public string Prompt(string content, string defaultValue = "")
    {
        // Uses window.prompt; when the user cancels, the browser returns null, so the result can
        // be null despite the string return type.
        return ((IJSInProcessRuntime)_js).Invoke<string>("prompt", content, defaultValue);
    }

    #endregion

    #region Util

    public async Task PlayAudioFile(string soundName)
    {
        await _js.InvokeVoidAsync("PlayAudioFile", soundName);
    }

    public async Task CopyToClipboard(string text)
    {
        await _js.InvokeVoidAsync("CopyToClipboard", text);
    }

    public async Task<string> PasteFromClipboard()
    {
        return await _js.InvokeAsync<string>("PasteFromClipboard");
    }

    /// <summary>
    /// The bytes are sent as a Base64 string, so the JavaScript SaveContentAsFile function receives
    /// text and has to decode it to rebuild the file content.
    /// </summary>
    public void SaveContentAsFile(string filename, byte[] content)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("SaveContentAsFile", filename, Convert.ToBase64String(content));
    }

    #endregion

    #region Settings and preferences

    /// <summary>
    /// Sends both the theme value and its light-subset flag, which is computed on the .NET side by
    /// IsLightSubset.
    /// </summary>
    public void SetTheme(SettingsTheme themeId)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("SetTheme", themeId, themeId.IsLightSubset());
    }

    public void SetGridFontFamily(SettingsGridFontFamily fontFamily)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("SetGridFontFamily", fontFamily.GetFontFamily());
    }

    public async Task<decimal> GetGridRowAvgHeight(string gridId)
    {
        return await _js.InvokeAsync<decimal>("GetGridRowAvgHeight", gridId);
    }

    #endregion

    #region Technology view

    public void ToggleCanvasUnackedPhase(string id, bool isPhaseOn)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("ToggleCanvasUnackedPhase", id, isPhaseOn);
    }

    public void SetCanvasCursorClickable(string id)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("SetCanvasCursor", id, "pointer");
    }

    /// <summary>
    /// This method and SetCanvasCursorClickable call the same SetCanvasCursor script and differ
    /// only in the cursor value they pass.
    /// </summary>
    public void ClearCanvasCursor(string id)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("SetCanvasCursor", id, "");
    }

    public void EnsureCanvasTooltipPosition(string id, float x, float y)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("EnsureCanvasTooltipPosition", id, x, y);
    }

    public void ToggleMainMenu(bool isVisible)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("ToggleMainMenu", isVisible);
    }

    /// <summary>
    /// NavigationManager.BaseUri always ends with a slash, so uri should be relative with no
    /// leading slash; a leading slash would put a doubled slash into the opened address.
    /// </summary>
    public void OpenUriInNewBrowserTab(string uri)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("open", _navigationManager.BaseUri + uri, "_blank");
    }

    public void OpenRemoteUrlInNewBrowserTab(string url)
    {
        ((IJSInProcessRuntime)_js).InvokeVoid("open", url, "_blank");
    }

    #endregion

    #region SimpleSpreadsheet

    public async Task InitSpreadsheet(string id, byte[] fileBytes)
    {
        await _js.InvokeVoidAsync("InitSpreadsheet", id, fileBytes);
    }

    public async Task DestroySpreadsheet(string id)
    {
        await _js.InvokeVoidAsync("DestroySpreadsheet", id);
    }

    #endregion
}
