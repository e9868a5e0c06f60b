/*
 * Keeps two linked trace toggles in local state and reports them only from OnOk, which sends both
 * through OptionsUpdated and then closes the dropdown.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class ToolbarTrace
{
  private bool _isDropdownOpen;

  [Parameter]
  public bool Trace { get; set; }

  [Parameter]
  public bool ShowDebugMessages { get; set; }

  [Parameter]
  public bool Disabled { get; set; }

  [Parameter]
  public EventCallback<ToolbarTraceOptionsChangedArgs> OptionsUpdated { get; set; }

  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object>? AdditionalAttributes { get; set; }

  private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var classes) ?? false ? classes.ToString() ?? string.Empty : string.Empty;

  private void TraceEnabledClick(bool newValue)
  {
    Trace = newValue;

    if (newValue is false)
    {
      // Turning trace off also clears debug, so debug never stays on without trace.
      ShowDebugMessages = false;
    }
  }

  private void DebugEnabledClick(bool newValue)
  {
    ShowDebugMessages = newValue;

    if (newValue is true)
    {
      // Turning debug on forces trace on; turning debug off leaves trace unchanged.
      Trace = true;
    }
  }

  private async Task OnOk()
  {
    await OptionsUpdated.InvokeAsync(new ToolbarTraceOptionsChangedArgs
    {
      Trace = Trace,
      ShowDebugMessages = ShowDebugMessages
    });

    // Reached only after the callback completes; if it throws, the dropdown stays open.
    _isDropdownOpen = false;
  }
}
