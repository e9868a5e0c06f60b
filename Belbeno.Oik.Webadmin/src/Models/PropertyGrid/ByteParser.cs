using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// Helper class for descriptors, that uses value type of byte
/// </summary>
/// <remarks>
/// Parsing uses Byte.TryParse.
/// </remarks>
public class ByteParser<T> : IGenericNumberParser<T>
{
    /// <summary>
    /// Gets the Minimal possible value of the target type<br/>
    /// Returns <see cref="byte.MinValue"/>
    /// </summary>
    public T MinValue => (T)(object)byte.MinValue;

    /// <summary>
    /// Gets the Maximum possible value of the target type<br/>
    /// Returns <see cref="byte.MaxValue"/>
    /// </summary>
    public T MaxValue => (T)(object)byte.MaxValue;

    /// <summary>
    /// Gets the size of the step of movement<br/>
    /// Returns 1
    /// </summary>
    public T MinimalStep => (T)(object)(byte)1;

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
        // Parses with the current culture; text outside 0..255 fails, and result becomes 0.
        if (byte.TryParse(value, out var res))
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
        // A null value counts as 0.
        var parsedOriginal = (byte?)(object?)originalValue ?? 0;
        var parsedStep = (byte?)(object?)step ?? 0;

        // The sum wraps rather than throwing; for example 250 + 10 gives 4.
        return (T)(object)(byte)(parsedOriginal + parsedStep);
    }

    /// <summary>
    /// Calculates and returns the next possible value (step down) based on the original value and a step size.
    /// </summary>
    /// <param name="originalValue">The original value.</param>
    /// <param name="step">The step size to use for calculating the next value.</param>
    /// <returns>The next possible value based on the original value and the step size.</returns>
    public T StepDown(T originalValue, T step)
    {
        var parsedOriginal = (byte?)(object?)originalValue ?? 0;
        // Unlike the other parsers, a null step defaults to 1 when stepping down.
        var parsedStep = (byte?)(object?)step ?? 1;

        // The difference wraps below zero; for example 3 - 5 gives 254.
        return (T)(object)(byte)(parsedOriginal - parsedStep);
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
        // Any null bound or value fails the check rather than counting as unbounded.
        if (value is null || minValue is null || maxValue is null)
        {
            return false;
        }

        // Unboxing throws if T is not exactly byte.
        var parsedValue = (byte)(object)value;
        var parsedMinValue = (byte)(object)minValue;
        var parsedMaxValue = (byte)(object)maxValue;

        return parsedValue >= parsedMinValue && parsedValue <= parsedMaxValue;
    }
}
