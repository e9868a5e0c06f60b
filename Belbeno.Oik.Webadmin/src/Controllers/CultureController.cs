using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Webadmin.Controllers;

/// <summary>
/// Sets the culture cookie the request localization reads (CultureSelector navigates here), then goes back.
/// </summary>
[Route("[controller]/[action]")]
public class CultureController : Controller
{
    public IActionResult Set(string culture, string redirectUri)
    {
        if (!string.IsNullOrEmpty(culture))
        {
            HttpContext.Response.Cookies.Append(CookieRequestCultureProvider.DefaultCookieName,
                CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture, culture)));
        }
        return LocalRedirect(string.IsNullOrEmpty(redirectUri) || !Url.IsLocalUrl(redirectUri) ? "/" : redirectUri);
    }
}
