/*
 * Backs a boolean column's filter menu that shows one checkbox per value. Each checked value is
 * stored as an equality filter inside the menu's composite descriptor. Each checkbox reads its
 * state back from that same list, so the descriptor is the only state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using Telerik.DataSource;

namespace Belbeno.Oik.Web.ClientX.Components
{
    [Authorize]
    public partial class BoolTextFilter
    {
        [Parameter, EditorRequired]
        public FilterMenuTemplateContext Context { get; set; } = null!;

        [Parameter, EditorRequired]
        public BoolPresentation BoolPresentation { get; set; } = new();

        [Parameter, EditorRequired]
        public string ColumnName { get; set; } = string.Empty;

        /// <summary>
        /// Entries that are not plain FilterDescriptors map to null, so only simple filters count.
        /// The boxed values compare by value, so a stored true matches true.
        /// </summary>
        private bool IsCheckboxInCurrentFilter(bool booleanVal)
        {
            var descriptor = Context.FilterDescriptor;

            var vals = descriptor.FilterDescriptors
                .Select(f => (f as FilterDescriptor)?.Value)
                .ToList();

            return vals.Contains(booleanVal);
        }

        private void UpdateChecked(bool isChecked, bool booleanVal)
        {
            var compositeFilterDescriptor = Context.FilterDescriptor;
            // Or lets checking both true and false match rows of either value; with And, no row
            // could match both.
            compositeFilterDescriptor.LogicalOperator = FilterCompositionLogicalOperator.Or;

            if (!isChecked)
            {
                // Unchecking expects a matching descriptor to exist. First throws if none does,
                // and only the first match is removed.
                var filterDescriptor = compositeFilterDescriptor.FilterDescriptors
                    .First(x => x is FilterDescriptor { Value: bool value } && value == booleanVal);

                compositeFilterDescriptor.FilterDescriptors.Remove(filterDescriptor);
                return;
            }

            compositeFilterDescriptor.FilterDescriptors.Add(
                new FilterDescriptor()
                {
                    Member = ColumnName,
                    MemberType = typeof(bool),
                    Operator = FilterOperator.IsEqualTo,
                    Value = booleanVal
                });
        }
    }
}
