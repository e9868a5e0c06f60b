
/*
 * Two-value choice of handler context: Current is 0, Ui is 1.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public enum HandlerContext
    {
        Current,
        Ui,
    }
}
