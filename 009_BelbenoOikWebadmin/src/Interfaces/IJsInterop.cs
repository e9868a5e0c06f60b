using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Interfaces;

/// <summary>
/// The browser functions of wwwroot/js/interop.js.
/// </summary>
public interface IJsInterop
{
    Task<decimal> GetElementHeight(string id);
    Task<decimal> GetElementWidth(string id);
    Task SetElementWidth(string id, int width);
    Task<decimal> GetGridRowAvgHeight(string gridId);
    Task<decimal> GetGridContainerHeight(string gridId);
    Task<decimal> GetGridPagerHeight(string gridId);
    Task<int> CalculateGridPageSize(string gridId);
    Task ScrollIntoView(string elementId);
    Task TriggerFileDownload(string fileName, string fileUrl);
    Task SpellcheckOff();
    Task SetAbsolutesRelativeLeftPosition(string baseId, string absoluteId, int offset);
    Task<bool> IsOutOfBounds(string id);
    Task Blur();
    Task PreventNonNumericInput(string id, bool remove);
    Task ClickElement(ElementReference element);
    Task<Models.BrowserDimensions> GetBrowserDimensions();
}
