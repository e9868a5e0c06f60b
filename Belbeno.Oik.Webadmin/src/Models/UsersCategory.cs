using Belbeno.Oik.Tm;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// User security objects
/// </summary>
public class UsersCategory : IUsersListItem
{
    /// <summary>
    /// Gets the Category name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets the Category<see cref="UserCategoryType"/>.
    /// </summary>
    public UserCategoryType Type { get; set; }

    /// <summary>
    /// Gets the Category<see cref="UserCategoryType"/>.
    /// </summary>
    public UserCategoryType CategoryType => Type;

    /// <summary>
    /// Gets the user data if exists.
    /// </summary>
    public List<IUsersListItem> Children { get; set; } = new List<IUsersListItem>();
}
