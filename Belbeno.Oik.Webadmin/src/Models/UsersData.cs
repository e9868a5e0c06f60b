using Belbeno.Oik.Tm;
using Belbeno.Oik.Webadmin.Utils;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// User security objects
/// </summary>
public class UsersData : IUsersListItem
{
    /// <summary>
    /// Gets the user database index.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets the user name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets the user name without Ms server and domain prefix
    /// </summary>
    public string NoPrefixName => Name.TrimStart('*', '.');

    public bool Modified { get; set; }

    /// <summary>
    /// Gets the users category.
    /// </summary>
    public UsersCategory? Category { get; init; }

    /// <summary>
    /// Gets the user policy.
    /// </summary>
    public UserPolicyPresentation UserPolicy { get; set; } = new UserPolicyPresentation();

    /// <summary>
    /// Gets the generic security objects.
    /// </summary>
    public List<SecurityData> SecurityObjects { get; set; } = new List<SecurityData>();

    /// <summary>
    /// Gets the user data if exists.
    /// </summary>
    public List<IUsersListItem> Children { get; }

    /// <summary>
    /// Gets the Category<see cref="UserCategoryType"/>.
    /// </summary>
    public UserCategoryType CategoryType => Category!.Type;

    /// <summary>
    /// Gets the user nickname.
    /// </summary>
    public string Nickname => (SecurityObjects.SingleOrDefault(x => (x is SecurityDataExtended) && x.PipeName == "TMS") as SecurityDataExtended)?.ExtendedUserData.UserNickname ?? string.Empty;
}
