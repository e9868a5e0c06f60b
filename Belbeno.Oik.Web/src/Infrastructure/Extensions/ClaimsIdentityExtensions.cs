/*
 * Reads the value of the first claim of a given type on an identity, returning an empty string
 * rather than null when no such claim exists.
 */
using System.Linq;
using System.Security.Claims;

namespace Belbeno.Oik.Web.Infrastructure.Extensions
{
    public static class ClaimsIdentityExtensions
    {
        public static string GetClaim(this ClaimsIdentity identity, string type)
        {
            var claim = identity.Claims.FirstOrDefault(c => c.Type == type);
            return claim == null ? string.Empty : claim.Value;
        }
    }
}
