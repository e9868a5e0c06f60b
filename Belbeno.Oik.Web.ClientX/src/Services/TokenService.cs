/*
 * Stores a single token string in browser local storage under one fixed key, which all three
 * methods read, write or remove.
 */
using Blazored.LocalStorage;
using Belbeno.Oik.Web.ClientX.Interfaces;

namespace Belbeno.Oik.Web.ClientX.Services;

public class TokenService : ITokenService
{
    private readonly ILocalStorageService _localStorage;
    /// <summary>
    /// Changing this key strands tokens already saved under the old one.
    /// </summary>
    private const string Key = "belbeno-oik-web-token";
    
    public TokenService(ILocalStorageService localStorage)
    {
        _localStorage = localStorage;
    }
    
    public async Task<string?> GetToken()
    {
        return await _localStorage.GetItemAsStringAsync(Key);
    }

    public async Task SetToken(string token)
    {
        await _localStorage.SetItemAsStringAsync(Key, token);
    }

    public async Task ClearToken()
    {
        await _localStorage.RemoveItemAsync(Key);
    }
}
