namespace Belbeno.Oik.Utils;

/// <summary>The extension form of ConvertUtils.Parse the XML loaders call on attribute text.</summary>
public static class ParseExtensions
{
    /// <summary>The text as T (an enum by name or number, or any convertible type); the default when it is not one.</summary>
    public static T Parse<T>(this string value, T defaultValue) => ConvertUtils.Parse(value, defaultValue);
}
