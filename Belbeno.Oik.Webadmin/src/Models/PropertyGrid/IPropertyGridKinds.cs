namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>A property edited as a number.</summary>
public interface IPropertyGridPropertyNumeric : IPropertyGridProperty
{
}

/// <summary>A property of a value type edited through its own component.</summary>
public interface IPropertyGridValueTypeProperty : IPropertyGridProperty
{
}

/// <summary>A property chosen from the values of an enum.</summary>
public interface IPropertyGridEnumProperty : IPropertyGridProperty
{
}

/// <summary>
/// Number parsing and stepping of one numeric type for the numeric input.
/// </summary>
public interface IGenericNumberParser<T>
{
    T MinValue { get; }
    T MaxValue { get; }
    T MinimalStep { get; }
    bool TryParse(string value, out T result);
    T StepUp(T originalValue, T step);
    T StepDown(T originalValue, T step);
    bool ValueFitConstrains(T value, T minValue, T maxValue);
}
