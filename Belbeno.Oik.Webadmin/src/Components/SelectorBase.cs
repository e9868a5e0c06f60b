using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

/// <summary>
/// A drop-down choice of one value among text/value items; selecting closes the list and reports the value.
/// </summary>
public abstract class SelectorBase<TItem> : ComponentBase
{
    private bool _isDropdownOpen;
    private IEnumerable<TextValueItem<TItem>>? _dataSource;
    private List<TextValueItem<TItem>> _innerData = new();

    [Parameter] public IEnumerable<TextValueItem<TItem>> Data { get; set; } = Enumerable.Empty<TextValueItem<TItem>>();

    [Parameter] public TItem? Value { get; set; }

    /// <summary>A caption before the choice.</summary>
    [Parameter] public string? Label { get; set; }

    [Parameter] public EventCallback<TItem> ValueChanged { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected string ExtraClasses =>
        AdditionalAttributes?.TryGetValue("class", out var value) == true ? value?.ToString() ?? string.Empty : string.Empty;

    protected TextValueItem<TItem>? SelectedItem { get; set; }

    /// <summary>The items as a list, kept while Data stays the same (items compare by reference).</summary>
    protected List<TextValueItem<TItem>> InnerData
    {
        get
        {
            if (!ReferenceEquals(_dataSource, Data))
            {
                _dataSource = Data;
                _innerData = Data?.ToList() ?? new List<TextValueItem<TItem>>();
            }
            return _innerData;
        }
    }

    protected bool IsDropdownOpen
    {
        get => _isDropdownOpen;
        set
        {
            if (_isDropdownOpen == value) return;
            _isDropdownOpen = value;
            StateHasChanged();
        }
    }

    protected async Task SelectItem(TextValueItem<TItem> item)
    {
        SelectedItem = item;
        IsDropdownOpen = false;
        Value = item.Value;
        await ValueChanged.InvokeAsync(item.Value);
    }
}
