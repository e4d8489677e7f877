using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace MelvaVik.Licensing;

/// <summary>
/// Checks license tokens offline against an RSA public key. One instance can be reused across
/// calls.
/// </summary>
public sealed class LicenseTokenValidator
{
    private readonly RsaSecurityKey _publicKey;

    /// <summary>
    /// The public key is embedded as a constant unless one is passed in.
    /// Rotating it requires republishing MelvaVik.Licensing.
    /// </summary>
    public LicenseTokenValidator(string? publicKeyPem = null)
    {
        var pem = publicKeyPem ?? EmbeddedSigningKey.PublicKeyPem;

        var rsa = RSA.Create();
        rsa.ImportFromPem(pem.AsSpan());
        _publicKey = new RsaSecurityKey(rsa);
    }

    /// <summary>
    /// Validates signature + expiry + machine binding. The machine binding is the
    /// key part: a JWT copied to another machine fails because of the machine_id
    /// mismatch. Returns null on any failure — caller decides UX.
    /// </summary>
    public ValidatedLicense? Validate(string jwt, string expectedMachineId)
    {
        var handler = new JwtSecurityTokenHandler();
        var parameters = new TokenValidationParameters
        {
            ValidateIssuer = true, ValidIssuer = "vendor.example",
            ValidateAudience = true, ValidAudience = "melvavik-app",
            ValidateLifetime = true, ClockSkew = TimeSpan.FromMinutes(2),
            IssuerSigningKey = _publicKey,
            ValidateIssuerSigningKey = true
        };

        // Any exception, including a malformed token or a signature from a different key, becomes
        // a null result.
        try
        {
            var principal = handler.ValidateToken(jwt, parameters, out var token);
            var jwtToken = (JwtSecurityToken)token;

            var subject = jwtToken.Subject;
            var email = principal.FindFirst("email")?.Value ?? "";
            var machineId = principal.FindFirst("machine_id")?.Value ?? "";
            var plan = principal.FindFirst("plan")?.Value ?? "";

            // Ordinal match: MachineFingerprint emits uppercase hex, so a machine_id in any other
            // case is rejected.
            if (!string.Equals(machineId, expectedMachineId, StringComparison.Ordinal))
                return null;

            return new ValidatedLicense(subject, email, machineId, plan, jwtToken.ValidTo);
        }
        catch
        {
            return null;
        }
    }
}
