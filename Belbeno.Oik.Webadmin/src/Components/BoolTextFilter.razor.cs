/*
 * Renders a boolean column's filter menu as two checkboxes: one for false and one for true,
 * labelled from BoolPresentation. Each checkbox's checked state is read from the Telerik filter
 * context's composite descriptor on every render. Toggling a checkbox adds or removes an IsEqualTo
 * descriptor for that value in the same composite. The context passed in is the only state; it is
 * changed in place and the component keeps nothing of its own.
 */
using System.Linq;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Belbeno.Oik.Webadmin.Models;

using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;

namespace Belbeno.Oik.Webadmin.Components
{
    public class BoolTextFilter : ComponentBase
    {
        /// <summary>
        /// Название колонки
        /// </summary>
        [Parameter, EditorRequired]
        public string ColumnName { get; set; } = string.Empty;

        /// <summary>
        /// Передача контекста фильтра
        /// </summary>
        [Parameter, EditorRequired]
        public FilterMenuTemplateContext Context { set; get; } = null!;

        /// <summary>
        /// Что выбирать для true-false (Верно/Выключено)
        /// </summary>
        [Parameter, EditorRequired]
        public BoolPresentation BoolPresentation { get; set; } = new BoolPresentation();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literal and unique within this method, so Blazor's diff can
            // match each node between renders; new nodes need their own fixed numbers.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "px-4 py-2");
            builder.OpenComponent<TelerikCheckBox<bool>>(4);
            // The false checkbox comes first, and its state is recomputed from the descriptors on
            // each render, so it also reflects filters set outside this component.
            builder.AddAttribute(5, "Value", IsCheckboxInCurrentFilter(false));
            // The new checkbox value decides add or remove, and the fixed false tells
            // UpdateChecked which value's descriptor to touch.
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => UpdateChecked(value, false)));
            builder.AddAttribute(7, "Id", "is-not-active");
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n    ");
            builder.OpenElement(9, "label");
            builder.AddAttribute(10, "for", "is-not-active");
            builder.AddContent(11, BoolPresentation.FalseText);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(12, "\n\n  ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "px-4 py-2");
            builder.OpenComponent<TelerikCheckBox<bool>>(15);
            builder.AddAttribute(16, "Value", IsCheckboxInCurrentFilter(true));
            builder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => UpdateChecked(value, true)));
            builder.AddAttribute(18, "Id", "is-active");
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n    ");
            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "for", "is-active");
            builder.AddContent(22, BoolPresentation.TrueText);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Определяет выбран ли оператор в текущем фильтре.
        /// </summary>
        private bool IsCheckboxInCurrentFilter(bool booleanVal)
        {
            // Entries that are not a plain FilterDescriptor, such as nested composites, project to
            // null and so never match.
            var currentChecked = Context.FilterDescriptor
                .FilterDescriptors
                .Select(f => (f as FilterDescriptor)?.Value)
                .ToList();

            // Contains compares boxed values by Equals, so a descriptor whose Value is the bool
            // true matches booleanVal true, while a string "True" would not.
            return currentChecked.Contains(booleanVal);
        }

        /// <summary>
        /// Обновляет коллекцию фильтров.
        /// </summary>
        private void UpdateChecked(bool isChecked, bool booleanVal)
        {
            var compositeFilterDescriptor = Context.FilterDescriptor;
            // Or is set on every change, so with both boxes checked a row passes when the column
            // is false or true.
            compositeFilterDescriptor.LogicalOperator = FilterCompositionLogicalOperator.Or;

            if (!isChecked)
            {
                // First throws InvalidOperationException when no descriptor holds booleanVal, so
                // an uncheck must follow a check of the same value. Only one match is removed if
                // there are several.
                var filterDescriptor = compositeFilterDescriptor.FilterDescriptors
                           .First(x => x is FilterDescriptor fd && fd.Value is bool val && val == booleanVal);
                compositeFilterDescriptor.FilterDescriptors.Remove(filterDescriptor);
            }
            else
            {
                // No duplicate check is made here; the checkbox shows checked once a matching
                // descriptor exists, so a second add would need it to be unchecked first.
                compositeFilterDescriptor.FilterDescriptors.Add(new FilterDescriptor
                {
                    Member = ColumnName,
                    MemberType = typeof(bool),
                    Operator = FilterOperator.IsEqualTo,
                    Value = booleanVal
                });
            }
        }
    }
}
