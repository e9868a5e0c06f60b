using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// Helper class for descriptors, that uses value type of long
/// </summary>
/// <remarks>
/// Parsing uses Long.TryParse.
/// </remarks>
public class LongParser<T> : IGenericNumberParser<T>
{
    /// <summary>
    /// Gets the Minimal possible value of the target type<br/>
    /// Returns <see cref="long.MinValue"/>
    /// </summary>
    public T MinValue => (T)(object)long.MinValue;

    /// <summary>
    /// Gets the Maximum possible value of the target type<br/>
    /// Returns <see cref="long.MaxValue"/>
    /// </summary>
    public T MaxValue => (T)(object)long.MaxValue;

    /// <summary>
    /// Gets the size of the step of movement<br/>
    /// Returns 1
    /// </summary>
    public T MinimalStep => (T)(object)(long)1;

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
        // Values outside the long range fail, and result becomes 0.
        if (long.TryParse(value, out var res))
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
        var parsedOriginal = (long?)(object?)originalValue ?? 0;
        var parsedStep = (long?)(object?)step ?? 0;

        // Wraps on overflow: long.MaxValue + 1 gives long.MinValue.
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
        var parsedOriginal = (long?)(object?)originalValue ?? 0;
        var parsedStep = (long?)(object?)step ?? 0;

        // Wraps on underflow: long.MinValue - 1 gives long.MaxValue.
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

        // Unboxing throws if T is not exactly long.
        var parsedValue = (long)(object)value;
        var parsedMinValue = (long)(object)minValue;
        var parsedMaxValue = (long)(object)maxValue;

        return parsedValue >= parsedMinValue && parsedValue <= parsedMaxValue;
    }
}
