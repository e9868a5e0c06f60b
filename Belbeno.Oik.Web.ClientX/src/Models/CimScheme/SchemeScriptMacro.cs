namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// A script macro of the scheme: a call "Name(arg, ...)" ending a script line is replaced by the
/// content with each argument name replaced by the argument given.
/// </summary>
public class SchemeScriptMacro
{
    public string Name { get; set; } = string.Empty;
    public List<string> Args { get; set; } = new();
    public string Content { get; set; } = string.Empty;
}
