using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.IdentityModel.Tokens;

namespace Torrovio.Authentication.Contracts
{
    /// <summary>
    /// Creates signed JWTs and checks their expiry.
    /// </summary>
    public interface IJwtTokenService
    {
        string CreateToken(string data, SecurityKey key, IDictionary<string, object> claims = null, TimeSpan? expiresIn = default);

        /// <summary>
        /// Whether the token's expiry, brought forward by <paramref name="earlyExpiry"/>, has passed.
        /// </summary>
        bool IsTokenExpired(SecureString token, TimeSpan? earlyExpiry = default);
    }
}
