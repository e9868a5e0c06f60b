/*
 * Holds the Id and Name of the bound list, set once at creation.
 */
namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmTagList;

public class TmTagList
{
    public required Guid Id { get; init; }

    public required string Name { get; init; }
}
