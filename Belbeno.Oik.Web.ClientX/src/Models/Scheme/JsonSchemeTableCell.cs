/*
 * Holds one scheme table cell's values as nullable properties, so a value missing from the source
 * stays null instead of zero.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public class JsonSchemeTableCell
{
    public byte? IsSpan { get; set; }
    public byte? RSpan { get; set; }
    public byte? CSpan { get; set; }
    public string? T { get; set; }
    public string? Col { get; set; }
    public string? BgCol { get; set; }
    public byte? Styl { get; set; }
    public byte? Al { get; set; }
    public byte? VAl { get; set; }
    public byte? Size { get; set; }
}
