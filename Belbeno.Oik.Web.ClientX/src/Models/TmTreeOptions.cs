namespace Belbeno.Oik.Web.ClientX.Models;

/// <summary>What a TM tree picker shows and how its buttons read.</summary>
public class TmTreeOptions
{
    public ShowTmTags TagsToShow { get; init; } = ShowTmTags.All;
    public string AddButtonText { get; init; } = string.Empty;
    public string RemoveButtonText { get; init; } = string.Empty;
}
