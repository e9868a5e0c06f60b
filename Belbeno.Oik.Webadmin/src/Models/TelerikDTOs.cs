/*
 * SelectorProperty pairs a selected value with its options and exposes both untyped through
 * ISelectorProperty. TextValueItem shows its own text, or falls back to the value's string form.
 */
using System.Collections;

namespace Belbeno.Oik.Webadmin.Models;

public class SelectorProperty<T> : ISelectorProperty
{
    public T Value { get; set; }

    public IEnumerable<TextValueItem<T>> Options { get; set; }

    public object GenericValue => Value;

    public IEnumerable GenericOptions => Options;
}

public class TextValueItem<T>
{
    private readonly string _text = string.Empty;

    public string Text
    {
        get
        {
            // An empty or null text falls back: Value 5 with no text gives "5", and a null Value
            // gives "".
            if (!string.IsNullOrEmpty(_text))
            {
                return _text;
            }
            else
            {
                return $"{Value}";
            }
        }
        init => _text = value;
    }

    public T Value { get; set; }
}
