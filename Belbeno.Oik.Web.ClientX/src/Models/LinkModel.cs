/*
 * A link's text and target, fixed after initialization and empty by default.
 */
namespace Belbeno.Oik.Web.ClientX.Models;
public class LinkModel
{
    public string Text { get; init; } = string.Empty;

    public string HRef { get; init; } = string.Empty;
}
