/*
 * Issues signed JWTs for sessions and supplies the matching validation parameters to the JwtBearer
 * scheme. Both use the same in-memory Key, so after a restart old tokens fail validation, just as
 * their sessions are gone. A token carries the session id, the user's name and the permission
 * bits.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Belbeno.Oik.Web.Infrastructure.Services
{
    /// <summary>
    /// Issues and checks the API's tokens. The key is made at start: a token lives no longer than the
    /// session it names, and sessions live in this process.
    /// </summary>
    public class TokenIssuer
    {
        public const string PermissionsClaim = "permissions";

        /// <summary>
        /// 32 random bytes give a 256-bit HMAC key; each start of the host makes a new one.
        /// </summary>
        public SymmetricSecurityKey Key { get; } = new(RandomNumberGenerator.GetBytes(32));

        /// <summary>
        /// With the default, a token issued at 08:00 UTC expires at 20:00 UTC, whether or not its
        /// session still lives.
        /// </summary>
        public TimeSpan Lifetime { get; init; } = TimeSpan.FromHours(12);

        /// <summary>
        /// Issue and this check read the same Key, so only tokens signed by this process pass.
        /// </summary>
        public TokenValidationParameters ValidationParameters => new()
        {
            ValidIssuer = JwtTokenDefs.Issuer,
            ValidAudience = JwtTokenDefs.Audience,
            IssuerSigningKey = Key,
        };

        public string Issue(UserInfrastructure infrastructure)
        {
            var user = infrastructure.UserInfo;
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = JwtTokenDefs.Issuer,
                Audience = JwtTokenDefs.Audience,
                Expires = DateTime.UtcNow.Add(Lifetime),
                SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.HmacSha256),
                Claims = new Dictionary<string, object>
                {
                    [UserService.SessionClaim] = infrastructure.SessionId,
                    ["name"] = user.Name,
                    [PermissionsClaim] = ((ulong)user.Permissions).ToString(),
                },
            });
        }
    }
}
