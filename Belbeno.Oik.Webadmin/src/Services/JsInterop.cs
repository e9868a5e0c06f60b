/*
 * Forwards element sizing, grid paging, scrolling, focus, input filtering and file-download
 * requests from Blazor code to named browser script functions, returning whatever the script
 * reports. Every method is one awaited call through the injected runtime, with no other state, so
 * calls are independent and can be made in any order. Results are deserialized into the requested
 * C# type, so a script that returns a value of a different shape fails at the await.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Belbeno.Oik.Webadmin.Services;

/// <summary>
/// Thin wrappers over global functions in the browser script; each name must match a function
/// defined there, or the call fails at runtime.
/// </summary>
public class JsInterop : IJsInterop
{
    /// <summary>
    /// The only state; every method forwards through this runtime.
    /// </summary>
    private readonly IJSRuntime _js;
    public JsInterop(IJSRuntime js)
    {
        _js = js;
    }

    /// <summary>
    /// Sizes come back as decimal because the browser reports fractional pixel values.
    /// </summary>
    public async Task<decimal> GetElementHeight(string id)
    {
        return await _js.InvokeAsync<decimal>("GetElementHeight", id);
    }

    public async Task<decimal> GetElementWidth(string id)
    {
        return await _js.InvokeAsync<decimal>("GetElementWidth", id);
    }

    public async Task SetElementWidth(string id, int width)
    { 
        // Reads return decimal but this write takes whole pixels, so a value read back may not
        // match exactly what was set.
        await _js.InvokeVoidAsync("SetElementWidth", id, width);
    }

    public async Task<decimal> GetGridRowAvgHeight(string gridId)
    {
        return await _js.InvokeAsync<decimal>("GetGridRowAvgHeight", gridId);
    }

    public async Task<decimal> GetGridContainerHeight(string gridId)
    {
        return await _js.InvokeAsync<decimal>("GetGridContainerHeight", gridId);
    }

    public async Task<decimal> GetGridPagerHeight(string gridId)
    {
        return await _js.InvokeAsync<decimal>("GetGridPagerHeight", gridId);
    }

    public async Task<int> CalculateGridPageSize(string gridId)
    {
        return await _js.InvokeAsync<int>("CalculateGridPageSize", gridId);
    }

    public async Task ScrollIntoView(string elementId)
    {
        await _js.InvokeVoidAsync("ScrollIntoView", elementId);
    }

    /// <summary>
    /// Arguments are passed by position, so the script function must take file name first and URL
    /// second.
    /// </summary>
    public async Task TriggerFileDownload(string fileName, string fileUrl)
    {
        await _js.InvokeVoidAsync("TriggerFileDownload", fileName, fileUrl);
    }
    
    public async Task SpellcheckOff()
    {
        // Takes no target, so the script alone decides which elements lose spellchecking.
        await _js.InvokeVoidAsync("SpellcheckOff");    
    }

    public async Task SetAbsolutesRelativeLeftPosition(string baseId, string absoluteId, int offset)
    { 
        await _js.InvokeVoidAsync("SetAbsolutesRelativeLeftPosition", baseId, absoluteId, offset);
    }

    public async Task<bool> IsOutOfBounds(string id)
    { 
        return await _js.InvokeAsync<bool>("IsOutOfBounds", id);
    }

    public async Task Blur()
    {
        await _js.InvokeVoidAsync("Blur");
    }

    public async Task PreventNonNumericInput(string id, bool remove)
    {
        // The remove flag is passed unchanged to the script, which uses it to choose what to do.
        await _js.InvokeVoidAsync("PreventNonNumericInput", id, remove);
    }

    public async Task ClickElement(ElementReference element)
    {
        // Calls the element's native click method through the ClickElement function of interop.js.
        await _js.InvokeVoidAsync("ClickElement", element);
    }
    
    public async Task<Models.BrowserDimensions> GetBrowserDimensions()
    {
        // Property names of the object returned by the script must map onto BrowserDimensions, or
        // those properties stay at their defaults.
        return await _js.InvokeAsync<Models.BrowserDimensions>("GetBrowserDimensions");
    }
}
