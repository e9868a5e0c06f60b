/*
 * Renders a toolbar selector over a list of items of any type. It shows a label with the current
 * item, a dropdown opened by clicking the label, and left and right arrows that step through
 * InnerData. The arrow handlers compute a wrapped index and hand the chosen item to SelectItem
 * from the base class. IsDropdownOpen is shared by the label click, the full-screen overlay and
 * the list, and the arrows stay invisible until the control is hovered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Shared;

namespace Belbeno.Oik.Webadmin.Components;

public class ToolbarSelector<TItem> : SelectorBase<TItem>
{
    /// <summary>
    /// Steps to the following item, wrapping from the last to the first; an empty list does
    /// nothing.
    /// </summary>
    private async Task OnNextClick()
    {
        if (!InnerData.Any()) return;

        var selectedIndex = 0;
        // With nothing selected, both arrows start at the first item rather than stepping from it.
        if (SelectedItem == null)
        {
            await SelectItem(InnerData[selectedIndex]);
            return;
        }

        // IndexOf returns -1 when the selection is not in InnerData, which gives 0 here, the first
        // item. For example, with three items a selection at index 2 gives 3, which exceeds Count
        // - 1 = 2 and so wraps to 0.
        selectedIndex = InnerData.IndexOf(SelectedItem) + 1;
        if (selectedIndex > InnerData.Count - 1)
        {
            selectedIndex = 0;
        }
        await SelectItem(InnerData[selectedIndex]);
    }

    /// <summary>
    /// Mirrors OnNextClick, stepping backwards and wrapping from the first item to the last.
    /// </summary>
    private async Task OnPreviousClick()
    {
        if (!InnerData.Any()) return;

        var selectedIndex = 0;
        if (SelectedItem == null)
        {
            await SelectItem(InnerData[selectedIndex]);
            return;
        }

        // For example, with three items index 0 gives -1 and wraps to 2; a selection not in the
        // list gives -1 - 1 = -2, which also wraps to the last item.
        selectedIndex = InnerData.IndexOf(SelectedItem) - 1;
        if (selectedIndex < 0)
        {
            selectedIndex = InnerData.Count - 1;
        }
        await SelectItem(InnerData[selectedIndex]);
    }

    private void OnClick()
    {
        IsDropdownOpen = true;
    }

    private void OnOutsideClick()
    {
        IsDropdownOpen = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var dropdownState = IsDropdownOpen ? "visible" : "collapse";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "relative " + ExtraClasses);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class",
            "flex justify-between items-center h-8 rounded bg-button-color group\n" +
            "                text-text-color\n" +
            "                has-[:active]:bg-button-pressed-color\n" +
            "                disabled:bg-button-flat-disabled-color");

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        // The arrows keep their space but appear only while the control is hovered.
        builder.AddAttribute(6, "class",
            "invisible flex justify-start items-center rounded-l min-w-[30px] h-full pl-3 mr-1\n" +
            "                       hover:bg-button-flat-hover-color group-hover:visible\n" +
            "                       focus:outline-none");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPreviousClick));
        builder.OpenComponent<BelbenoSvgIcon>(8);
        builder.AddComponentParameter(9, "class", "fill-svg-fill w-full h-full");
        builder.AddComponentParameter(10, "Icon", BelbenoSvgIcons.ArrowLeft);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(11, "\n\n\n        ");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "cursor-pointer flex-grow text-center truncate");
        // The title shows the full selected text on hover, since the label area truncates long
        // names.
        builder.AddAttribute(14, "title", SelectedItem?.Text ?? "");
        // Clicking the label area only opens the dropdown; this handler never closes it.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.OpenElement(16, "span");
        builder.AddContent(17, Label);
        builder.CloseElement();
        if (SelectedItem != null)
        {
            builder.AddMarkupContent(18, "<span> - </span>\n                ");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "font-bold");
            builder.AddContent(21, SelectedItem.Text ?? "");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(22, "\n\n        ");

        builder.OpenElement(23, "div");
        // A full-screen transparent layer shown while the dropdown is open; a click anywhere
        // outside the list hits it and closes the dropdown.
        builder.AddAttribute(24, "class", "fixed " + (IsDropdownOpen ? "block" : "hidden") + " left-0 top-0 bottom-0 right-0 z-10");
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOutsideClick));
        builder.CloseElement();

        builder.AddMarkupContent(26, "\n\n        ");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class",
            "z-10 px-4 py-2 top-1 left-1 w-max rounded absolute \n" +
            "                    " + dropdownState + " \n" +
            "                    group-disabled:collapse shadow-[0_3px_6px_rgba(0,0,0,0.3)] bg-popup-bg");
        // Entries reuse the same sequence numbers on every iteration, as Blazor's diffing expects
        // for content built in a loop, and each click passes its own item to SelectItem.
        foreach (var item in InnerData)
        {
            // Highlighting compares references, so only the exact object in SelectedItem is
            // marked, even if another item compares equal to it.
            var selectedClass = ReferenceEquals(SelectedItem, item) ? "text-dropdown-selected-text-color" : "";
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class",
                "flex items-center \n" +
                "                            h-[24px] cursor-pointer hover:text-dropdown-hover-text-color\n" +
                "                            " + selectedClass);
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await SelectItem(item)));
            builder.OpenElement(32, "span");
            builder.AddContent(33, item.Text);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(34, "\n\n        ");

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "class",
            "invisible flex justify-end items-center rounded-r min-w-[30px] h-full pr-3 ml-0.5\n" +
            "                       hover:bg-button-flat-hover-color group-hover:visible\n" +
            "                       focus:outline-none");
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNextClick));
        builder.OpenComponent<BelbenoSvgIcon>(39);
        builder.AddComponentParameter(40, "class", "fill-svg-fill w-full h-full");
        builder.AddComponentParameter(41, "Icon", BelbenoSvgIcons.ArrowRight);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
