/*
 * Renders a Telerik grid filter menu that edits a two-condition composite filter for a column
 * whose item type is string, DateTime or a non-enum value type. The constructor sorts TItem into a
 * FilterType and builds localized operator lists. OnParametersSet takes the first and last
 * descriptors from the context's composite filter. Rendering then binds selectors and inputs to
 * those descriptor objects. Change handlers write the chosen operators, match values and logical
 * operator back into the same descriptor instances rather than into copies.
 */
using BlazorPro.BlazorSize;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.DataSource;

namespace Belbeno.Oik.Webadmin.Components;

public class CustomColumnGenericFilter<TItem> : ComponentBase
{
    /// <summary>
    /// Selects the type-dependent prefix used for operator resource keys in PrepareOperatorsList.
    /// </summary>
    protected enum FilterType
    {
        String,
        Number,
        Date
    }
    
    private readonly IEnumerable<TextValueItem<FilterOperator>> _conditionData;
    private readonly IEnumerable<TextValueItem<FilterCompositionLogicalOperator>> _compositionData;
    /// <summary>
    /// These descriptors stay unset until OnParametersSet runs, which Blazor calls before the first
    /// BuildRenderTree.
    /// </summary>
    private CompositeFilterDescriptor _compositeDescriptor = default!;
    private FilterDescriptor _firstDescriptor = default!;
    private FilterDescriptor _secondDescriptor = default!;
    /// <summary>
    /// Starts as And and is replaced by the context's logical operator once parameters are set.
    /// </summary>
    private FilterCompositionLogicalOperator _compositionOperator;
    private readonly FilterType _type;
    
    [Parameter]
    [EditorRequired]
    public string ColumnName { get; set; } = string.Empty;
    
    [Parameter]
    [EditorRequired]
    public Telerik.Blazor.Components.FilterMenuTemplateContext? Context { get; set; }

    private FilterOperator FirstConditionOperator
    {
        get => _firstDescriptor.Operator;
    }

    private FilterOperator SecondConditionOperator
    {
        get => _secondDescriptor.Operator;
    }

    public CustomColumnGenericFilter()
    {
        var type = typeof(TItem);
        // Because && binds tighter than ||, this rejects any reference type other than String and
        // any enum. For example, TItem = object or TItem = DayOfWeek throws here.
        if (!type.IsValueType && type.Name != nameof(String) || type.IsEnum)
        {
            throw new ArgumentOutOfRangeException(nameof(TItem));
        }
        switch (type.Name)
        {
            case nameof(DateTime):
                _type = FilterType.Date;
                break;
            case nameof(String):
                _type = FilterType.String;
                break;
            default:
            {
                if (!type.IsValueType)
                {
                    throw new ArgumentOutOfRangeException(nameof(TItem));
                }
                // Every other value type, such as int, float or Guid, is treated as a number
                // filter.
                _type = FilterType.Number;
                break;
            }
        }
        _compositionOperator = FilterCompositionLogicalOperator.And;
        // Must run after the switch, because the operator resource keys depend on _type.
        _conditionData = PrepareOperatorsList<FilterOperator>(typeDependant: true);
        _compositionData = PrepareOperatorsList<FilterCompositionLogicalOperator>();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CustomColumnFilterContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildFilterContent);
        builder.CloseComponent();
    }

    private void BuildFilterContent(RenderTreeBuilder builder)
    {
        // Each selector reserves sequence numbers sequence..sequence+4, and each match input
        // reserves up to sequence+12+3. That gives these ranges: first selector 2–6, first input
        // 7–22, composition selector 23–27, markup 28, second selector 29–33 and second input
        // 34–49, so the ranges never overlap.
        BuildSelector(builder, 2, FirstConditionOperator, HandleFirstConditionSelect, _conditionData, "!w-full mb-1");
        BuildMatchInput(builder, 7, _firstDescriptor, isFirst: true, "!w-full mb-1");
        BuildSelector(builder, 23, _compositionOperator, HandleCompositionOperatorSelect, _compositionData, "!w-[110px] mb-1");
        builder.AddMarkupContent(28, "\n\n  ");
        BuildSelector(builder, 29, SecondConditionOperator, HandleSecondConditionSelect, _conditionData, "!w-full mb-1");
        BuildMatchInput(builder, 34, _secondDescriptor, isFirst: false, "!w-full");
    }

    private void BuildSelector<T>(RenderTreeBuilder builder,
                                  int sequence,
                                  T value,
                                  Action<T> onChange,
                                  IEnumerable<TextValueItem<T>> data,
                                  string cssClass)
    {
        builder.OpenComponent<PropertyGridSelector<T>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddComponentParameter(sequence + 2, "ValueChanged", EventCallback.Factory.Create<T>(this, onChange));
        builder.AddComponentParameter(sequence + 3, "Data", data);
        builder.AddComponentParameter(sequence + 4, "class", cssClass);
        builder.CloseComponent();
    }

    private void BuildMatchInput(RenderTreeBuilder builder,
                                 int sequence,
                                 FilterDescriptor descriptor,
                                 bool isFirst,
                                 string cssClass)
    {
        // Both inputs are chosen from the first descriptor's MemberType. Each case shifts the
        // sequence by 4 so that different component kinds never share a sequence number. Member
        // types other than String, DateTime, Int32 or Single render no input.
        switch (_firstDescriptor.MemberType.Name)
        {
            case nameof(String):
                BuildInput<PropertyGridTextBox, string>(builder,
                                                        sequence,
                                                        descriptor.Value as string,
                                                        GetMatchChangeHandler<string>(isFirst),
                                                        cssClass);
                break;
            case nameof(DateTime):
                BuildInput<PropertyGridDateTimePicker, DateTime?>(builder,
                                                                  sequence + 4,
                                                                  descriptor.Value as DateTime?,
                                                                  GetMatchChangeHandler<DateTime?>(isFirst),
                                                                  cssClass);
                break;
            case nameof(Int32):
                BuildInput<PropertyGridNumericInput<int?>, int?>(builder,
                                                                 sequence + 8,
                                                                 descriptor.Value as int?,
                                                                 GetMatchChangeHandler<int?>(isFirst),
                                                                 cssClass);
                break;
            case nameof(Single):
                BuildInput<PropertyGridNumericInput<float?>, float?>(builder,
                                                                     sequence + 12,
                                                                     descriptor.Value as float?,
                                                                     GetMatchChangeHandler<float?>(isFirst),
                                                                     cssClass);
                break;
        }
    }

    private void BuildInput<TComponent, TValue>(RenderTreeBuilder builder,
                                                int sequence,
                                                TValue? value,
                                                Action<TValue> onChange,
                                                string cssClass) where TComponent : IComponent
    {
        builder.OpenComponent<TComponent>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddComponentParameter(sequence + 2, "ValueChanged", EventCallback.Factory.Create<TValue>(this, onChange));
        builder.AddComponentParameter(sequence + 3, "class", cssClass);
        builder.CloseComponent();
    }

    private Action<T> GetMatchChangeHandler<T>(bool isFirst)
    {
        // The method group is converted to Action<T>, and isFirst decides which descriptor
        // receives the typed value.
        return isFirst ? HandleGenericFirstMatchChange<T> : HandleGenericSecondMatchChange<T>;
    }

    protected override void OnParametersSet()
    {
        // First() throws on an empty collection. With a single entry, First and Last return the
        // same descriptor, so both rows edit one object.
        var compositeFilters = Context.FilterDescriptor.FilterDescriptors;
        var firstFilterDescriptor = compositeFilters.First() as FilterDescriptor;
        if (firstFilterDescriptor is not null && compositeFilters.Last() is FilterDescriptor secondFilterDescriptor)
        {
            _compositeDescriptor = Context.FilterDescriptor;
            _compositionOperator = _compositeDescriptor.LogicalOperator;
            _firstDescriptor = firstFilterDescriptor;
            _secondDescriptor = secondFilterDescriptor;
        }
        else
        {
            // Reached when the first or last entry is not a plain FilterDescriptor, for example a
            // nested composite descriptor.
            throw new Exception();
        }
    }
    
    private IEnumerable<TextValueItem<T>> PrepareOperatorsList<T>(bool typeDependant = false) where T : struct, Enum
    {
        var list = new List<TextValueItem<T>>();
        // Example: for a Number column and FilterOperator.IsEqualTo, the key becomes
        // "Filter_NumberIsEqualTo". For the composition list, And gives "Filter_And". Values
        // without a localized entry are left out, so the resources decide which operators are
        // offered.
        var typeDependantPrefix = typeDependant ? $"{_type}" : string.Empty;
        foreach (var val in Enum.GetValues<T>())
        {
            var resStringFormat = $"Filter_{typeDependantPrefix}{val}";
            if (LocalizationUtil.TryGetTelerikLocalizedName(resStringFormat, out var localizedName))
            {
                list.Add(new TextValueItem<T>()
                {
                    Value = val,
                    Text = localizedName
                });
            }
        }
        return list;
    }
    
    protected virtual void HandleFirstConditionSelect(FilterOperator newValue)
    {
        // The change lands on the descriptor instance taken from the context, not on a copy.
        _firstDescriptor.Operator = newValue;
    }

    protected virtual void HandleSecondConditionSelect(FilterOperator newValue)
    {
        _secondDescriptor.Operator = newValue;
    }

    protected virtual void HandleCompositionOperatorSelect(FilterCompositionLogicalOperator newValue)
    {
        // The context's composite is updated so the filter uses the new logic, and the field is
        // updated so the next render shows it in the selector.
        Context.FilterDescriptor.LogicalOperator = newValue;
        _compositionOperator = newValue;
    }

    private void HandleGenericFirstMatchChange<T>(T val)
    {
        // The typed value is stored as is, so clearing a nullable input sets Value to null.
        _firstDescriptor.Value = val;
    }
    
    private void HandleGenericSecondMatchChange<T>(T val)
    {
        _secondDescriptor.Value = val;
    }
}
