using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public partial class BelbenoCheckbox : ComponentBase
    {
        /// <summary>
        /// Unique per instance so the label's for attribute points at this checkbox even when
        /// several are on one page.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        /// <summary>
        /// Gets or sets a value indicating whether the checkbox is checked or not.
        /// </summary>
        [Parameter]
        public bool Value { get; set; }

        /// <summary>
        /// Gets or sets the eventcallback for the <see cref="Value"/>>
        /// </summary>
        [Parameter]
        public EventCallback<bool> ValueChanged { get; set; }

        /// <summary>
        /// Shown both as label text and as the tooltip, since the label may be truncated.
        /// </summary>
        [Parameter]
        public string Label { get; set; } = string.Empty;

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        /// <summary>
        /// The caller's classes go on the outer wrapper, not the input, so the input keeps its own
        /// styling.
        /// </summary>
        private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out object? classes) ?? false
            ? classes.ToString() ?? string.Empty
            : string.Empty;

        /// <summary>
        /// Only a real bool true disables the box; a string such as "true" or a missing key leaves
        /// it enabled.
        /// </summary>
        private bool Disabled => AdditionalAttributes?.TryGetValue("disabled", out object? disabled) ?? false
            ? disabled is bool b && b
            : false;
    }
}
