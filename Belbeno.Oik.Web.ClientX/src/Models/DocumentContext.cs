/*
 * Base for contexts that open one document, identified by its Guid and carrying its display name.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

public class DocumentContext : PageContext
{
    public Guid DocId { get; set; }

    public string Name { get; set; } = string.Empty;
}
