namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// The names scripts of the CIM scheme use for element properties and functions: a property by
/// its name in any case, a function by its name with a lower-case first letter.
/// </summary>
public static class SchemeScriptProperties
{
    public static bool TryParseProperty(string name, out SchemeScriptProp prop) =>
        Enum.TryParse(name, true, out prop) && Enum.IsDefined(prop);

    public static string ToLowerFirstChar(this SchemeScriptFn fn) =>
        Enum.GetName(fn) is { Length: > 0 } name ? char.ToLowerInvariant(name[0]) + name[1..] : string.Empty;
}
