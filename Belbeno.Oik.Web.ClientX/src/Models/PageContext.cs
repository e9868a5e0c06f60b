/*
 * Empty base for the contexts passed to pages; derived types add each page's state.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

public class PageContext
{
}
