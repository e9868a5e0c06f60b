/*
 * Declares the JSON contracts of the user endpoints. UserData binds the /api/user route to
 * UserResponse, which carries the login state, ids, name, category and permission bits under short
 * property names. LoginRequest carries the credentials in, and LoginResponse carries a token back.
 */
using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.Shared.EndpointModels.User;

public class UserData : EndpointWithoutRequestData<UserResponse>
{
    public override string Route => "/api/user";
}

public class UserResponse : EndpointResponse
{
    [JsonPropertyName("isLoggedIn")] public bool IsLoggedIn { get; set; }
    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("groupId")] public int GroupId { get; set; }
    /// <summary>
    /// The short names such as "n" and "cat" must match the API's JSON exactly; an unmatched name
    /// leaves the default empty string.
    /// </summary>
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    [JsonPropertyName("cat")] public string Category { get; set; } = string.Empty;
    /// <summary>The bits of <see cref="Models.UserPermissions"/>.</summary>
    [JsonPropertyName("p")] public ulong Permissions { get; set; }
}

/// <summary>The body the client posts to /api/user/login.</summary>
public class LoginRequest
{
    [JsonPropertyName("username")] public string Username { get; set; } = string.Empty;
    [JsonPropertyName("password")] public string Password { get; set; } = string.Empty;
}

public class LoginResponse
{
    [JsonPropertyName("token")] public string Token { get; set; } = string.Empty;
}
