/*
 * Fills a Telerik grid column filter menu with one checkbox per option. Each checked option is
 * stored as an IsEqualTo FilterDescriptor on ColumnName in the context's composite filter, and
 * every render reads the checkbox state back from there.
 */
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace Belbeno.Oik.Webadmin.Components;

public class CustomColumnCheckboxFilter : ComponentBase {
    [Parameter, EditorRequired] public FilterMenuTemplateContext Context { get; set; } = null!;
    [Parameter, EditorRequired] public string ColumnName { get; set; } = string.Empty;
    [Parameter, EditorRequired] public IEnumerable<string> Options { get; set; } = Enumerable.Empty<string>();

    /// <summary>
    /// An option is checked when any plain FilterDescriptor has a string Value equal to it; nested
    /// composites are skipped.
    /// </summary>
    private bool IsChecked(string item) => Context.FilterDescriptor.FilterDescriptors
        .Any(x => (x as FilterDescriptor)?.Value as string == item);

    private void OnValueChanged(string option, bool newValue) {
        var descriptors = Context.FilterDescriptor.FilterDescriptors;
        var descriptor = descriptors.SingleOrDefault(x => x is FilterDescriptor { Value: string value } && value == option);
        // Only real changes act: unchecking a present option removes it, checking an absent one
        // adds it, and anything else changes nothing.
        switch (newValue, descriptor) {
            case (false, not null):
                descriptors.Remove(descriptor);
                break;
            case (true, null):
                descriptors.Add(new FilterDescriptor {
                    Member = ColumnName,
                    MemberType = typeof(string),
                    Operator = FilterOperator.IsEqualTo,
                    Value = option
                });
                break;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<CustomColumnFilterContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => {
            foreach (var option in Options) {
                content.OpenComponent<BelbenoCheckbox>(2);
                content.AddComponentParameter(3, "class", "mb-2");
                content.AddComponentParameter(4, "Value", IsChecked(option));
                content.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, newValue => OnValueChanged(option, newValue)));
                content.AddComponentParameter(6, "Label",
                    string.IsNullOrEmpty(option) ? L.CustomColumnCheckboxFilter__NoName : option);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
