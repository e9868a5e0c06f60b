/*
 * Holds the database connection settings shared by all services. The defaults apply until the
 * worker replaces the username and password.
 */
namespace Belbeno.Oik.Logger.Services;

public class Config
{
    public string SqlHost { get; private set; } = "127.0.0.1";
    public int SqlPort { get; private set; } = 5432; 
    public string SqlUsername { get; private set; } = "postgres";
    public string SqlPassword { get; private set; } = "";
    public bool IsDebugMode { get; private set; }

    /// <summary>
    /// This is the only code shown that changes the settings. It must run before the first database
    /// write to take effect.
    /// </summary>
    public void UpdateSqlUsernamePassword(string username, string password)
    {
        SqlUsername = username;
        SqlPassword = password;
    }
}
