/*
 * Extension methods on XmlWriter that write an attribute only when the value is worth writing: it
 * must differ from a chosen default, be non-null or non-empty, or pass a caller's condition. When
 * a method skips a value, the attribute is simply absent from the output, so readers must treat a
 * missing attribute as the default.
 */
using System;

namespace Belbeno.Oik.Utils;

using System.Xml;

public static class XmlWriterExtensions
{
    /// <summary>
    /// exceptValue defaults to default(TValue), so for int 0 is omitted and 5 is written as "5"
    /// using the current culture.
    /// </summary>
    public static void WriteAttributeExceptValue<TValue>(this XmlWriter writer, string localName, TValue value, TValue exceptValue = default(TValue))
    {
        if (value == null || value.Equals(exceptValue))
        {
            return;
        }

        writer.WriteAttributeString(localName, value.ToString());
    }

    /// <summary>
    /// Null and empty strings are skipped even when the condition holds.
    /// </summary>
    public static void WriteAttributeIfCondition(this XmlWriter writer, string localName, string value, bool condition = true)
    {
        if (!condition)
        {
            return;
        }

        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        writer.WriteAttributeString(localName, value);
    }

    /// <summary>
    /// Only null is skipped; other values are written through their ToString.
    /// </summary>
    public static void WriteAttributeIfCondition(this XmlWriter writer, string localName, object value, bool condition = true)
    {
        if (!condition || value == null)
        {
            return;
        }

        writer.WriteAttributeString(localName, value.ToString());
    }

    /// <summary>
    /// Guid.Empty is skipped; other values use the standard hyphenated 36-character form.
    /// </summary>
    public static void WriteAttributeIfCondition(this XmlWriter writer, string localName, Guid value, bool condition = true)
    {
        if (!condition || value == Guid.Empty)
        {
            return;
        }

        writer.WriteAttributeString(localName, value.ToString());
    }
}
