/*
 * Renders up to two tree lists of access rights, basic and extended, with a checkbox on each row,
 * and writes checkbox changes straight into the rights' security data. BuildRenderTree builds each
 * non-empty tree through BuildRightsTree, which sends row clicks to ExpandCollapseTreeItem and
 * checkbox changes to OnCheck. OnCheck dispatches by item type: basic rights set or clear bits in
 * an effective mask, extended rights set one byte to 1 or 0, and groups pass the value down to
 * their children recursively. After each change the Checked callback is raised so the parent can
 * react to the changed items.
 */
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public class UsersListRightsTree : ComponentBase
    {
        /// <summary>
        /// Checkbox value changed event.
        /// </summary>
        [Parameter]
        public EventCallback Checked { get; set; }

        /// <summary>
        /// Выключить возможность управления правами.
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; } = false;

        /// <summary>
        /// Two-letter ISO code of the current culture, for example "en" under en-US.
        /// </summary>
        private string LangCode
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }
        }

        /// <summary>
        /// Basic access rights.
        /// </summary>
        [Parameter]
        public IEnumerable<IAccessRightsItem> BasicRights { get; set; } = Enumerable.Empty<IAccessRightsItem>();
        /// <summary>
        /// Set by the reference capture in BuildRightsTree once the tree renders, and null until
        /// then, which ExpandCollapseTreeItem checks before using it.
        /// </summary>
        TelerikTreeList<IAccessRightsItem> _basicRightsRef;

        /// <summary>
        /// Extended access rights.
        /// </summary>
        [Parameter]
        public IEnumerable<IAccessRightsItem> ExtendedRights { get; set; } = Enumerable.Empty<IAccessRightsItem>();
        TelerikTreeList<IAccessRightsItem> _extendedRightsRef;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "overflow-hidden overflow-y-auto thin-scrollbar");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col");

            // An empty collection renders no tree, so its reference field stays null.
            if (BasicRights.Any())
            {
                // Regions scope sequence numbers, so both BuildRightsTree calls can reuse the
                // numbers 0 to 7 without clashing when the render tree is diffed.
                builder.OpenRegion(4);
                // The click lambda reads the field when it is invoked rather than now, so it sees
                // the reference captured after rendering.
                BuildRightsTree(builder,
                                BasicRights,
                                L.UsersListRightsTree__BasicRights,
                                args => ExpandCollapseTreeItem(args, _basicRightsRef),
                                value => _basicRightsRef = value);
                builder.CloseRegion();
            }

            if (ExtendedRights.Any())
            {
                builder.OpenRegion(5);
                BuildRightsTree(builder,
                                ExtendedRights,
                                L.UsersListRightsTree__ExtendedRights,
                                args => ExpandCollapseTreeItem(args, _extendedRightsRef),
                                value => _extendedRightsRef = value);
                builder.CloseRegion();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildRightsTree(RenderTreeBuilder builder,
                                     IEnumerable<IAccessRightsItem> data,
                                     string title,
                                     Func<TreeListRowClickEventArgs, Task> onRowClick,
                                     Action<TelerikTreeList<IAccessRightsItem>> captureRef)
        {
            builder.OpenComponent<TelerikTreeList<IAccessRightsItem>>(0);
            builder.AddComponentParameter(1, "Data", data);
            builder.AddComponentParameter(2, "OnRowClick",
                                          EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, onRowClick));
            // Makes the tree list read child rows from each item's Children property.
            builder.AddComponentParameter(3, "ItemsField", "Children");
            builder.AddComponentParameter(4, "OnStateInit",
                                          EventCallback.Factory.Create<TreeListStateEventArgs<IAccessRightsItem>>(this, OnStateInit));
            builder.AddComponentParameter(5, "Class", "if-rights-tree");
            builder.AddComponentParameter(6, "TreeListColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<TreeListColumn>(0);
                columns.AddComponentParameter(1, "Title", title);
                columns.AddComponentParameter(2, "Expandable", true);
                columns.AddComponentParameter(3, "Template", (RenderFragment<object>)(context => cell =>
                {
                    // The template context arrives as object, and rows that are not rights items
                    // get an empty cell.
                    if (context is not IAccessRightsItem item)
                        return;

                    cell.OpenComponent<BelbenoCheckbox>(0);
                    cell.AddComponentParameter(1, "disabled", Disabled);
                    cell.AddComponentParameter(2, "class", "ml-[7px] inline-flex overflow-hidden");
                    cell.AddComponentParameter(3, "Label", item.Text);
                    cell.AddComponentParameter(4, "Value", item.IsChecked);
                    // Each checkbox closes over its own item, so a change reaches OnCheck for that
                    // exact node.
                    cell.AddComponentParameter(5, "ValueChanged",
                                               EventCallback.Factory.Create<bool>(this, async val => await OnCheck(item, val)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(7, value => captureRef((TelerikTreeList<IAccessRightsItem>)value));
            builder.CloseComponent();
        }

        private static void OnStateInit(TreeListStateEventArgs<IAccessRightsItem> args)
        {
            // Each tree starts with no rows expanded.
            args.TreeListState.ExpandedItems = new List<IAccessRightsItem>();
        }

        private async Task OnCheck(IAccessRightsItem item, bool newValue)
        {
            // An item of none of these four types changes nothing, but Checked is still raised.
            switch (item)
            {
                case BasicAccessRightGroup i: SetBasicGroupRights(i, newValue); break;
                case BasicAccessRightItem i: SetBasicRights(i, newValue); break;
                case ExtendedAccessRightItemsGroup i: SetExtendedGroupRights(i, newValue); break;
                case ExtendedAccessRightItem i: SetExtendedRights(i, newValue); break;
            }
            // Raised only after the data has been changed, so the handler sees the new values.
            await Checked.InvokeAsync();
        }

        private static void SetBasicGroupRights(BasicAccessRightGroup item, bool newValue)
        {
            // A group with null Children returns before its own bit is touched, so its mask stays
            // as it was.
            if (item.Children is null)
                return;

            // The group's own bit is set or cleared first with a fixed mask, and then the same
            // value goes to each child, recursing into subgroups.
            ApplyMask(item.SecurityData, 0x10000000, newValue);

            foreach (var child in item.Children)
            {
                switch (child)
                {
                    case BasicAccessRightGroup i: SetBasicGroupRights(i, newValue); break;
                    case BasicAccessRightItem i: SetBasicRights(i, newValue); break;
                }
            }
        }

        private static void SetBasicRights(BasicAccessRightItem item, bool newValue)
        {
            // Returning here keeps a null mask out of ApplyMask, where lifted operators on a null
            // operand would give a null result.
            if (item.Mask is null)
                return;

            ApplyMask(item.SecurityData, item.Mask, newValue);
        }

        private static void ApplyMask(SecurityData secData, uint? mask, bool newValue)
        {
            // Setting ORs the mask in, and clearing ANDs with its complement. With EffectiveMask
            // 0b0101 and mask 0b0100, true keeps 0b0101 and false gives 0b0001.
            if (newValue)
                secData.EffectiveMask |= mask;
            else
                secData.EffectiveMask &= ~mask;
        }

        private static void SetExtendedGroupRights(ExtendedAccessRightItemsGroup item, bool newValue)
        {
            // Extended groups have no value of their own here; they only pass the new value to
            // their children.
            if (item.Children is null)
                return;

            foreach (var child in item.Children)
            {
                switch (child)
                {
                    case ExtendedAccessRightItemsGroup i: SetExtendedGroupRights(i, newValue); break;
                    case ExtendedAccessRightItem i: SetExtendedRights(i, newValue); break;
                }
            }
        }

        private static void SetExtendedRights(ExtendedAccessRightItem item, bool newValue)
        {
            // An index past the end of Rights is ignored without error. An in-range byte becomes 1
            // when checked and 0 when unchecked.
            if (item.ByteIndex < item.SecurityData.ExtendedUserData.Rights.Length)
                item.SecurityData.ExtendedUserData.Rights[item.ByteIndex] = (byte)(newValue ? 1 : 0);
        }

        private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args, TelerikTreeList<IAccessRightsItem> treeRef)
        {
            // Leaf rows with null Children do nothing, and so do clicks that arrive before the
            // tree reference is captured.
            if (treeRef is null || args.Item is not IAccessRightsItem item || item.Children is null)
                return;

            var state = treeRef.GetState();
            // Copying the expanded items into a HashSet turns the toggle into a lookup by the
            // items' equality instead of a list scan.
            var expandedSet = new HashSet<IAccessRightsItem>(state.ExpandedItems);

            // Clicking an expanded row collapses it, and clicking a collapsed row expands it.
            if (expandedSet.TryGetValue(item, out var value))
                expandedSet.Remove(value);
            else
                expandedSet.Add(item);

            state.ExpandedItems = expandedSet;
            // The tree applies the new expanded set only when the whole state is written back.
            await treeRef.SetStateAsync(state);
            // Asks for a re-render so the toggled row shows its new state.
            args.ShouldRender = true;
        }
    }
}
