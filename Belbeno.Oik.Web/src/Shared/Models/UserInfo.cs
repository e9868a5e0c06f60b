using Belbeno.Oik.Web.Shared.EndpointModels.User;

namespace Belbeno.Oik.Web.Shared.Models
{
    /// <summary>
    /// The signed-in user. Built without user data, Id and GroupId are -1 and Name and Category are
    /// empty strings.
    /// </summary>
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
        /// A session that is not signed in (the API allows anonymous access).
        /// </summary>
        public bool IsAnonymous => !IsLoggedIn;

        public UserInfo() : this(false)
        {
        }

        public UserInfo(bool isLoggedIn, int id = -1, int groupId = -1, string name = null, string category = null,
            UserPermissions permissions = default)
        {
            IsLoggedIn = isLoggedIn;
            Id = id;
            GroupId = groupId;
            Name = name ?? string.Empty;
            Category = category ?? string.Empty;
            Permissions = permissions;
        }

        public static UserInfo CreateFromDto(UserResponse dto)
        {
            return new UserInfo(dto.IsLoggedIn, dto.Id, dto.GroupId, dto.Name, dto.Category, (UserPermissions)dto.Permissions);
        }
    }
}
