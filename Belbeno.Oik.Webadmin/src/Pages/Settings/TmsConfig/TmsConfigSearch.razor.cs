/*
 * Builds, by hand, a popup search dialog with a text box, a clear button and a pageable Telerik
 * tree list of results, where each result row has a button that reports its node through
 * GoToNodeClicked. The component keeps no search text of its own. Typing raises
 * SearchStringChanged, and the box shows whatever the parent passes back in SearchString. Enter
 * blurs focus through JsInterop and then raises SearchStarted. Clearing raises SearchStringChanged
 * with an empty string and then SearchStarted. Visibility is two-way, through Visible and
 * VisibleChanged, which are handed straight to PopupWindow.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Pages.Settings.TmsConfig;

public class TmsConfigSearch : ComponentBase
{
    /// <summary>
    /// The sequence numbers are fixed constants at each call site. Blazor's diffing uses them to
    /// match frames between renders, so each one must stay unique and must not change between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PopupWindow>(0);
        builder.AddComponentParameter(1, nameof(PopupWindow.Visible), Visible);
        // Passing VisibleChanged on lets the popup report its own closing to the parent, including
        // the overlay click enabled below.
        builder.AddComponentParameter(2, nameof(PopupWindow.VisibleChanged), EventCallback.Factory.Create<bool>(this, VisibleChanged));
        builder.AddComponentParameter(3, nameof(PopupWindow.CloseOnOverlayClick), true);
        builder.AddComponentParameter(4, nameof(PopupWindow.Title), L.TmsConfig__Search);
        builder.AddComponentParameter(5, "class", "max-w-[806px]");
        // This inner builder shadows the outer one. It writes the dialog body, which PopupWindow
        // renders as its ChildContent.
        builder.AddAttribute(6, nameof(PopupWindow.ChildContent), new RenderFragment(builder =>
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", """
                flex h-8 mb-6 pl-3 min-w-[308px] max-w-[308px] relative
                bg-button-color has-[:focus]:bg-button-flat-pressed-color hover:bg-button-flat-hover-color 
                transition-width duration-300
                rounded text-text-color group
                """);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex justify-center items-center h-full mr-2");

            builder.OpenComponent<Components.BelbenoSvgIcon>(11);
            builder.AddComponentParameter(12, "class", "fill-svg-fill h-4 w-4");
            builder.AddComponentParameter(13, nameof(Components.BelbenoSvgIcon.Icon), BelbenoSvgIcons.Search);
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(14, "\n\n    ");

            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "text");
            // The value is bound one way only. Typed text appears to persist only if the parent
            // stores the SearchStringChanged value and passes it back in SearchString.
            builder.AddAttribute(17, "value", SearchString);
            builder.AddAttribute(18, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
            builder.AddAttribute(20, "class", "bg-transparent outline-none h-full w-[244px]");
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n\n    ");

            builder.OpenElement(22, "button");
            // The clear button gets the class "collapse" when SearchString is null or empty and
            // "visible" otherwise. For example, "" hides the button and "ab" shows it.
            builder.AddAttribute(23, "class", $"""
                absolute right-3 flex justify-center items-center h-full group/clear
                    {(string.IsNullOrEmpty(SearchString) ? "collapse" : "visible")}
                """);
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClear));

            builder.OpenComponent<Components.BelbenoSvgIcon>(25);
            builder.AddComponentParameter(26, "class", """
                fill-svg-fill h-[10px] w-[10px] 
                             group-hover/clear:rotate-90
                             group-active/clear:rotate-[-90deg]  
                             transition-transform duration-300
                """);
            builder.AddComponentParameter(27, nameof(Components.BelbenoSvgIcon.Icon), BelbenoSvgIcons.X);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n\n  ");


            builder.OpenComponent(29, typeof(TelerikTreeList<SearchItem>));
            builder.AddComponentParameter(30, "Data", SearchItems);
            builder.AddComponentParameter(31, "Pageable", true);
            // Joining the int string with a char gives "100%".
            builder.AddComponentParameter(32, "Width", 100.ToString() + '%');
            builder.AddComponentParameter(33, "class", "grid-no-headers");
            builder.AddComponentParameter(34, "TreeListColumns", (RenderFragment)(builder =>
            {
                builder.OpenComponent<TreeListColumn>(35);
                builder.AddComponentParameter(36, nameof(TreeListColumn.Field), "Name");

                // The Telerik template passes each row as object. Anything that is not a
                // SearchItem renders an empty cell.
                builder.AddAttribute(37, "Template", new RenderFragment<object>(context =>
                    new RenderFragment(builder =>
                    {
                        var item = context as SearchItem;
                        if (item != null)
                        {
                            builder.OpenElement(38, "div");
                            builder.AddAttribute(39, "class", "flex justify-between");
                            builder.OpenElement(40, "span");
                            builder.AddContent(41, item.Text);
                            builder.CloseElement();
                            builder.AddMarkupContent(42, "\n              ");

                            builder.OpenComponent<ButtonFlatIcon>(43);
                            builder.AddComponentParameter(44, nameof(ButtonFlatIcon.Icon), BelbenoSvgIcons.ArrowRight);
                            // The lambda captures this row's item, so each button reports its own
                            // Node, which may be null and is passed on unchanged.
                            builder.AddComponentParameter(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                            {
                                await GoToNodeClicked.InvokeAsync(item.Node);
                            }));
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                    })));

                builder.CloseComponent();
            }));

            builder.CloseComponent();
        }));
        builder.CloseComponent();
    }
    [Inject]
    public IJsInterop JsInterop { get; set; }
    [Parameter]
    public string SearchString { get; set; } = string.Empty;
    [Parameter]
    public EventCallback<string> SearchStringChanged { get; set; }
    [Parameter]
    public EventCallback SearchStarted { get; set; }
    [Parameter]
    public EventCallback<CfTreeNode> GoToNodeClicked { get; set; }


    /// <summary>
    /// EditorRequired only makes the Razor tooling warn when a caller omits Visible. A value is
    /// still not enforced at run time.
    /// </summary>
    [Parameter, EditorRequired]
    public bool Visible { get; set; }
    [Parameter]
    public EventCallback<bool> VisibleChanged { get; set; }

    [Parameter]
    public IEnumerable<SearchItem> SearchItems { get; set; } = Enumerable.Empty<SearchItem>();
    /// <summary>
    /// Pairs the text shown in a result row with the node that row's button reports.
    /// </summary>
    public class SearchItem
    {
        public CfTreeNode? Node { get; init; }
        public string Text { get; init; } = string.Empty;
    }

    /// <summary>
    /// Keys are matched by args.Code, the physical key, so both the main Enter key and the keypad
    /// Enter start a search. Every other key is ignored.
    /// </summary>
    private async Task OnKeyPress(KeyboardEventArgs args)
    {
        switch (args.Code)
        {
            case "Enter":
            case "NumpadEnter":
                // Focus is removed from the input before the parent is told to search.
                await JsInterop.Blur();
                await SearchStarted.InvokeAsync();
                break;
        }
    }

    private async Task OnInput(ChangeEventArgs args)
    {
        // Input values that are not strings are dropped, and no event is raised for them.
        if (args.Value is not string s) return;

        await SearchStringChanged.InvokeAsync(s);
    }

    private async Task OnClear()
    {
        // The empty text is sent before SearchStarted. A parent that stores the
        // SearchStringChanged value therefore already holds the empty string when the search
        // starts.
        await SearchStringChanged.InvokeAsync(string.Empty);
        await SearchStarted.InvokeAsync();
    }
}
