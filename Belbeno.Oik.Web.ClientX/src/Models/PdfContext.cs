/*
 * Context for opening a PDF, using only the inherited document id and name.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

public class PdfContext : DocumentContext
{
}
