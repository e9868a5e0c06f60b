using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class ErrorPipeNoConnection : ComponentBase
{
    /// <summary>
    /// Gets or sets the name of the pipe, defaults to TMS
    /// </summary>
    [Parameter]
    public string PipeName { get; set; } = "TMS";
}
