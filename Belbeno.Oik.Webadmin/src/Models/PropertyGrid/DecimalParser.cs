/*
 * Implements the generic number parser for decimal by boxing every value through object. T must
 * therefore be decimal or decimal? at runtime, or the casts throw InvalidCastException. The limits
 * span the full decimal range, and the minimal step is 1.
 */
using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class DecimalParser<T> : IGenericNumberParser<T>
{
    public T MinValue => (T)(object)decimal.MinValue;

    public T MaxValue => (T)(object)decimal.MaxValue;

    public T MinimalStep => (T)(object)(1.0M);

    public bool TryParse(string value, out T result)
    {
        if (decimal.TryParse(value, out decimal parsedValue))
        {
            result = (T)(object)parsedValue;
            return true;
        }

        result = default!;
        return false;
    }

    public T StepUp(T originalValue, T step)
    {
        // A null value or step counts as zero, which can happen only when T is nullable, so
        // StepUp(null, 0.5) returns 0.5. A result beyond the decimal range throws
        // OverflowException.
        decimal originalNumber = (decimal?)(object?)originalValue ?? decimal.Zero;
        decimal stepNumber = (decimal?)(object?)step ?? decimal.Zero;
        return (T)(object)(originalNumber + stepNumber);
    }

    public T StepDown(T originalValue, T step)
    {
        decimal originalNumber = (decimal?)(object?)originalValue ?? decimal.Zero;
        decimal stepNumber = (decimal?)(object?)step ?? decimal.Zero;
        return (T)(object)(originalNumber - stepNumber);
    }

    public bool ValueFitConstrains(T value, T minValue, T maxValue)
    {
        if (value is null || minValue is null || maxValue is null)
        {
            return false;
        }

        // Both bounds are inclusive, so 5 fits [0, 5]. A null in any argument has already returned
        // false before these unboxing casts.
        decimal parsedValue = (decimal)(object)value;
        decimal parsedMinimum = (decimal)(object)minValue;
        decimal parsedMaximum = (decimal)(object)maxValue;
        return parsedValue >= parsedMinimum && parsedValue <= parsedMaximum;
    }
}
