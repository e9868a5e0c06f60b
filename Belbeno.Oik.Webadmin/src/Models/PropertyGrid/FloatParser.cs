/*
 * Applies the same boxing scheme to float, so T must be float or float? at runtime. MinValue is
 * the most negative finite float, not the smallest positive one, and the minimal step is 1.
 */
using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class FloatParser<T> : IGenericNumberParser<T>
{
    public T MinValue => (T)(object)float.MinValue;

    public T MaxValue => (T)(object)float.MaxValue;

    public T MinimalStep => (T)(object)(1F);

    public bool TryParse(string value, out T result)
    {
        if (float.TryParse(value, out float parsedValue))
        {
            result = (T)(object)parsedValue;
            return true;
        }

        result = default!;
        return false;
    }

    public T StepUp(T originalValue, T step)
    {
        // Null counts as zero. Float arithmetic never throws: float.MaxValue plus float.MaxValue
        // gives positive infinity, and a small step can vanish, as 16777216 + 1 stays 16777216.
        float originalNumber = (float?)(object?)originalValue ?? 0F;
        float stepNumber = (float?)(object?)step ?? 0F;
        return (T)(object)(originalNumber + stepNumber);
    }

    public T StepDown(T originalValue, T step)
    {
        float originalNumber = (float?)(object?)originalValue ?? 0F;
        float stepNumber = (float?)(object?)step ?? 0F;
        return (T)(object)(originalNumber - stepNumber);
    }

    public bool ValueFitConstrains(T value, T minValue, T maxValue)
    {
        if (value is null || minValue is null || maxValue is null)
        {
            return false;
        }

        float parsedValue = (float)(object)value;
        float parsedMinimum = (float)(object)minValue;
        float parsedMaximum = (float)(object)maxValue;
        // Both bounds are inclusive. A NaN value fails both comparisons, so it never fits.
        return parsedValue >= parsedMinimum && parsedValue <= parsedMaximum;
    }
}
