/*
 * An immutable snapshot of the current user, built from an optional TmUserInfo, a login flag and a
 * set of permission flags.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Infrastructure.Models
{
    public class UserInfo
    {
        public bool IsLoggedIn { get; }

        public int Id { get; }

        public int GroupId { get; }

        /// <summary>
        /// Имя пользователя может быть пустой строкой в случае, если вход в систему не совершился
        /// </summary>
        public string Name { get; }

        public string Category { get; }

        public UserPermissions Permissions { get; }

        /// <summary>
        /// Without tmUserInfo, Id and GroupId become -1 and Name and Category become empty strings,
        /// so a user who is not logged in still gets a non-null object; permissions default to the
        /// enum's zero value.
        /// </summary>
        public UserInfo(bool isLoggedIn, TmUserInfo tmUserInfo = null, UserPermissions permissions = default)
        {
            IsLoggedIn = isLoggedIn;
            Id = tmUserInfo?.Id ?? -1;
            GroupId = tmUserInfo?.GroupId ?? -1;
            Name = tmUserInfo?.Name ?? string.Empty;
            Category = tmUserInfo?.Category ?? string.Empty;
            Permissions = permissions;
        }
    }
}
