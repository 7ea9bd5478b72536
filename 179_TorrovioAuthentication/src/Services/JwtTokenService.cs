/*
 * Creates RS256-signed JWTs carrying standard time claims and checks whether a token has passed
 * its expiry, optionally treating it as expired early. Each method builds its own
 * JwtSecurityTokenHandler per call, so the only shared state is the logger. Tokens from
 * CreateToken carry the "exp" value that IsTokenExpired later compares against.
 */
namespace Torrovio.Authentication.Services;

using System.IdentityModel.Tokens.Jwt;
using System.Security;
using Microsoft.IdentityModel.Tokens;
using Torrovio.Authentication.Contracts;
using Torrovio.Authentication.Utils;
using Torrovio.Shared;


/// <summary>
/// Provides JWT (JSON Web Token) generation and validation services.
/// </summary>
public class JwtTokenService : IJwtTokenService
{
    private readonly ILogger mLogger;
    /// <summary>
    /// Initializes a new instance of the <see cref="JwtTokenService"/> class.
    /// </summary>
    /// <param name="logger">The logger used for diagnostic messages.</param>

    public JwtTokenService(ILogger logger)
    {
        mLogger = logger;
    }

    /// <summary>
    /// Generates and signs a JWT token containing the provided data.
    /// </summary>
    /// <param name="data">The main data to encode (e.g., subject, username, or ID).</param>
    /// <param name="key">Key used for RS256 signing.</param>
    /// <param name="claims">Optional extra claims. Claims already present ("sub", "nbf", "iat", "exp") are not overwritten.</param>
    /// <param name="expiresIn">Optional token lifetime. Defaults to 60 minutes if not specified.</param>
    /// <returns>Serialized JWT token string.</returns>
    public string CreateToken(
        string data,
        SecurityKey key,
        IDictionary<string, object>? claims = null,
        TimeSpan? expiresIn = default)
    {
        // Whitespace-only data is also rejected. It is reported as ArgumentNullException rather
        // than ArgumentException.
        if (string.IsNullOrWhiteSpace(data))
        {
            throw new ArgumentNullException(nameof(data));
        }

        try
        {
            var signingCredentials = new SigningCredentials(key, "RS256");

            var header = new JwtHeader(signingCredentials);

            // A single Unix-seconds timestamp feeds "nbf", "iat" and "exp", so all three are
            // consistent.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // With expiresIn of 30 minutes, "exp" is now + 1800. The cast to long drops fractional
            // seconds, so 90.7 seconds adds 90.
            var payload = new JwtPayload
            {
                { "sub", data },
                { "nbf", now },
                { "iat", now },
                { "exp", expiresIn.HasValue ? (now + (long)expiresIn.Value.TotalSeconds) : (now + 3600L) } // Default 1 hour expiry
            };

            if (claims != null)
            {
                foreach (var claim in claims)
                {
                    // Caller claims never replace "sub", "nbf", "iat" or "exp". Keys already in
                    // the payload keep their first value.
                    if (!payload.ContainsKey(claim.Key))
                    {
                        payload[claim.Key] = claim.Value;
                    }
                }
            }

            var token = new JwtSecurityToken(header, payload);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
        catch (Exception ex)
        {
            // Any failure, including an unusable key, surfaces as ArgumentException naming the key
            // parameter. The original exception is kept as the inner exception.
            throw new ArgumentException("Failed to create JWT token with provided RSA key.", nameof(key), ex);
        }
    }

    /// <inheritdoc />
    public bool IsTokenExpired(SecureString token, TimeSpan? earlyExpiry = default)
    {
        if (token.IsNullOrEmpty())
        {
            throw new ArgumentNullException(nameof(token));
        }

        var tokenHandler = new JwtSecurityTokenHandler();

        // ReadJwtToken only parses the token. The signature is not validated here.
        var jwtToken = tokenHandler.ReadJwtToken(token.ToStringExtension());
        var checkF = earlyExpiry ?? TimeSpan.FromSeconds(0);
        mLogger.LogDebug<JwtTokenService>("Authentication", $"Token expiration check. Current time = '{DateTimeOffset.Now}', expiration time = '{jwtToken.ValidTo:o}', early expiry = '{checkF.TotalSeconds} secs'");
        // If ValidTo is 12:00:00 UTC and earlyExpiry is 60 seconds, the token counts as expired
        // from 11:59:00 on. Reaching the boundary exactly also counts as expired.
        bool result = DateTime.UtcNow >= jwtToken.ValidTo.Subtract(checkF);
        if (result)
        {
            mLogger.LogInformation<JwtTokenService>("Authentication", "Authentication token is expired.");
        }

        return result;
    }
}
