/*
 * Names the three mouse buttons in order: left, middle, right.
 */
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

public enum MouseButtonType
{
    Left, Middle, Right
};
