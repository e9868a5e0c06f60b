/*
 * Declares the browser helpers called through JS interop: measuring and sizing elements and grids,
 * scrolling, downloads, input tweaks, blur, clicks and browser dimensions. Elements are named by
 * id string, except in ClickElement, which takes an ElementReference.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Interfaces;

/// <summary>
/// The browser functions of wwwroot/js/interop.js.
/// </summary>
public interface IJsInterop
{
    Task<decimal> GetElementHeight(string id);
    Task<decimal> GetElementWidth(string _id);
    Task SetElementWidth(string _id, int width);
    Task<decimal> GetGridRowAvgHeight(string gridId);
    Task<decimal> GetGridContainerHeight(string gridId);
    Task<decimal> GetGridPagerHeight(string gridId);
    /// <summary>
    /// Returns a whole row count, unlike the decimal measurements above.
    /// </summary>
    Task<int> CalculateGridPageSize(string gridId);
    Task ScrollIntoView(string elementId);
    Task TriggerFileDownload(string fileName, string fileUrl);
    Task SpellcheckOff();
    Task SetAbsolutesRelativeLeftPosition(string baseId, string absoluteId, int offset);
    Task<bool> IsOutOfBounds(string _id);
    Task Blur();
    Task PreventNonNumericInput(string _id, bool remove = false);
    Task ClickElement(ElementReference element);
    Task<Models.BrowserDimensions> GetBrowserDimensions();
}
