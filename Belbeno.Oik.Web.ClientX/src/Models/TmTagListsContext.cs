/*
 * Page context for tag lists, holding the selected item's Guid, or null when nothing is selected.
 */
using System;

namespace Belbeno.Oik.Web.ClientX.Models;

public class TmTagListsContext : PageContext
{
    public Guid? SelectedId { get; set; }
}
