/*
 * A renamable, named node in a user tree, tagged with a category.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public interface IUsersListItem
    {
        string Name { get; set; }
        List<IUsersListItem> Children { get; }
        UserCategoryType CategoryType { get; }

    }
}
