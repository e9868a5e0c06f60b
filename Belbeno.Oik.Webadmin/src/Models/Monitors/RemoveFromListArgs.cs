/*
 * Names a list and the TmTag to remove from it.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.Monitors;

public record RemoveFromListArgs
{
    public string ListName { get; init; } = string.Empty;

    public TmTag Tag { get; init; }
}
