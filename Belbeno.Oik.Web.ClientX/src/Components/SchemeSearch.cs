/*
 * Keeps the search text and its two options as private state, and on every edit of any of them
 * sends a fresh SearchInput built from all three through OnSearchInputChanged. The parent runs the
 * search and feeds back CurrentIndex and TotalCount, which only set the counter and whether the
 * next button is enabled. The input row appears only while the panel is open.
 */
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// The scheme's search panel: a toggle, the text with its case and whole-word options (each change
/// is sent as a new search input), the next-result button and "current / total".
/// </summary>
[Authorize]
public class SchemeSearch : ComponentBase
{
    /// <summary>
    /// These fields survive re-renders, and the parent cannot set them.
    /// </summary>
    private bool _isOpen;
    private string _text = string.Empty;
    private bool _isCaseSensitive;
    private bool _isWholeWord;

    [Parameter] public EventCallback<SearchInput> OnSearchInputChanged { get; set; }
    [Parameter] public EventCallback OnSearchNext { get; set; }
    [Parameter] public int CurrentIndex { get; set; }
    [Parameter] public int TotalCount { get; set; }

    /// <summary>
    /// Reads the fields at call time, so any setter must run before it.
    /// </summary>
    private Task Changed() => OnSearchInputChanged.InvokeAsync(new SearchInput(_text, _isCaseSensitive, _isWholeWord));

    /// <summary>
    /// Opening sends nothing. Closing sends an empty text but keeps both options, so reopening
    /// shows a blank box with the old options.
    /// </summary>
    private async Task Toggle()
    {
        _isOpen = !_isOpen;
        // Closing the panel clears the search, so no result stays highlighted.
        if (!_isOpen)
        {
            _text = string.Empty;
            await Changed();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex items-center space-x-2");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "k-button k-button-flat k-rounded-md k-button-md");
        builder.AddAttribute(5, "title", _isOpen ? L.Scheme__Search_ClosePanel : L.Scheme__Search_TogglePanel);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        builder.AddContent(7, "🔍");
        builder.CloseElement();

        if (_isOpen)
        {
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "search");
            builder.AddAttribute(10, "class", "k-input k-textbox");
            builder.AddAttribute(11, "value", _text);
            // Fires on every keystroke, so the parent receives one SearchInput per change, not one
            // per finished word.
            builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                _text = e.Value?.ToString() ?? string.Empty;
                return Changed();
            }));
            builder.CloseElement();

            RenderOption(builder, 13, L.Scheme__Search_CaseSensitive, _isCaseSensitive, v => _isCaseSensitive = v);
            RenderOption(builder, 14, L.Scheme__Search_WholeWordOnly, _isWholeWord, v => _isWholeWord = v);

            builder.OpenElement(15, "span");
            // CurrentIndex is shown as given, such as "2 / 5"; with no results the empty text
            // shows instead.
            builder.AddContent(16, TotalCount > 0 ? $"{CurrentIndex} / {TotalCount}" : L.Scheme__Search_Empty);
            builder.CloseElement();

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "k-button k-button-flat k-rounded-md k-button-md");
            // A false value leaves the attribute out, so the button is disabled only while there
            // are no results.
            builder.AddAttribute(20, "disabled", TotalCount == 0);
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSearchNext.InvokeAsync()));
            builder.AddContent(22, L.Scheme__Search_Next);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderOption(RenderTreeBuilder builder, int sequence, string title, bool value, Action<bool> set)
    {
        // The region lets this helper's sequence numbers start at zero on both calls without
        // clashing.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "flex items-center space-x-1 text-xs");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "checked", value);
        // For a checkbox the change value is a bool. The setter runs before Changed, so the new
        // SearchInput carries the new option.
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            set(e.Value is true);
            return Changed();
        }));
        builder.CloseElement();
        builder.OpenElement(6, "span");
        builder.AddContent(7, title);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
