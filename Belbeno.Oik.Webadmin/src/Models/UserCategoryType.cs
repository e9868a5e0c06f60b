/*
 * User categories; Oik is zero, so it is the default value.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public enum UserCategoryType
    {
        Oik,
        Os,
        Certificate
    }
}
