/*
 * Describes a tab by pipe name, title and tab type, all set at initialization.
 */
namespace Belbeno.Oik.Webadmin.Models;

public class TmTabPresentation
{
    public string PipeName { get; init; } = string.Empty;
    public string TabTitle { get; init; } = string.Empty;
    public TmTabType Type { get; init; }
}
