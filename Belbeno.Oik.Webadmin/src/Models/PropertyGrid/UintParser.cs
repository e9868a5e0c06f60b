using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// Helper class for descriptors, that uses value type of unsigned int
/// </summary>
/// <remarks>
/// Parsing uses Uint.TryParse.
/// </remarks>
public class UintParser<T> : IGenericNumberParser<T>
{
    /// <summary>
    /// Gets the Minimal possible value of the target type<br/>
    /// Returns <see cref="uint.MinValue"/>
    /// </summary>
    public T MinValue => (T)(object)uint.MinValue;

    /// <summary>
    /// Gets the Maximum possible value of the target type<br/>
    /// Returns <see cref="uint.MaxValue"/>
    /// </summary>
    public T MaxValue => (T)(object)uint.MaxValue;

    /// <summary>
    /// Gets the size of the step of movement<br/>
    /// Returns 1
    /// </summary>
    public T MinimalStep => (T)(object)1u;

    /// <summary>
    /// Parses a span of characters into a value.
    /// </summary>
    /// <param name="value">The span of characters to parse.</param>
    /// <param name="result">When this method returns, contains the result of successfully parsing <paramref name="value" /> or an undefined value on failure.</param>
    /// <returns>
    ///   <c>true</c> if <paramref name="value" /> was successfully parsed; otherwise, <c>false</c>.
    /// </returns>
    public bool TryParse(string value, out T result)
    {
        // Negative text fails to parse, as do values above uint.MaxValue.
        if (uint.TryParse(value, out uint res))
        {
            result = (T)(object)res;
            return true;
        }
        result = default;
        return false;
    }

    /// <summary>
    /// Calculates and returns the next possible value (step up) based on the original value and a step size.
    /// </summary>
    /// <param name="originalValue">The original value.</param>
    /// <param name="step">The step size to use for calculating the next value.</param>
    /// <returns>The next possible value based on the original value and the step size.</returns>
    public T StepUp(T originalValue, T step)
    {
        // A null value or step counts as 0.
        var parsedOriginal = (uint?)(object?)originalValue ?? 0;
        var parsedStep = (uint?)(object?)step ?? 0;

        // Unchecked uint arithmetic wraps: uint.MaxValue + 1 gives 0.
        return (T)(object)(parsedOriginal + parsedStep);
    }

    /// <summary>
    /// Calculates and returns the next possible value (step down) based on the original value and a step size.
    /// </summary>
    /// <param name="originalValue">The original value.</param>
    /// <param name="step">The step size to use for calculating the next value.</param>
    /// <returns>The next possible value based on the original value and the step size.</returns>
    public T StepDown(T originalValue, T step)
    {
        var parsedOriginal = (uint?)(object?)originalValue ?? 0;
        var parsedStep = (uint?)(object?)step ?? 0;

        // Stepping below zero wraps: 0 - 1 gives 4294967295.
        return (T)(object)(parsedOriginal - parsedStep);
    }

    /// <summary>
    /// dermines whether a given value is within a specified range.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="minValue">The minimum value of the range.</param>
    /// <param name="maxValue">The maximum value of the range.</param>
    /// <returns>True if the value is within the range, false otherwise.</returns>
    public bool ValueFitConstrains(T value, T minValue, T maxValue)
    {
        // Any null bound or value fails the check.
        if (value is null || minValue is null || maxValue is null)
        {
            return false;
        }

        // Unboxing throws if T is not exactly uint.
        var parsedValue = (uint)(object)value;
        var parsedMinValue = (uint)(object)minValue;
        var parsedMaxValue = (uint)(object)maxValue;

        return parsedValue >= parsedMinValue && parsedValue <= parsedMaxValue;
    }
}
