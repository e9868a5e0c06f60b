/*
 * Asynchronous contract for reading, storing and clearing a string token.
 */
namespace Belbeno.Oik.Web.ClientX.Interfaces;

public interface ITokenService
{
    Task<string> GetToken();
    Task SetToken(string token);
    Task ClearToken();
}
