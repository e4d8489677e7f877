using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using MelvaVik.Licensing;
using Microsoft.IdentityModel.Tokens;

namespace MelvaVik.Tests;

public sealed class LicensingPartsTests
{
    [Fact]
    public void Validator_RejectsMalformedTokenAndForeignSignature()
    {
        var machineId = MachineFingerprint.Compute();
        var validator = new LicenseTokenValidator();
        // A well-formed token for this machine, signed by a key that is not the embedded one.
        var foreign = new JwtSecurityTokenHandler().CreateEncodedJwt(new SecurityTokenDescriptor
        {
            Issuer = "vendor.example", Audience = "melvavik-app", Expires = DateTime.UtcNow.AddDays(1),
            Subject = new ClaimsIdentity([new Claim("email", "ann@example.com"), new Claim("machine_id", machineId)]),
            SigningCredentials = new SigningCredentials(new RsaSecurityKey(RSA.Create(2048)), SecurityAlgorithms.RsaSha256)
        });

        Assert.Null(validator.Validate("not-a-jwt", machineId));
        Assert.Null(validator.Validate(foreign, machineId));
    }

    [Fact]
    public void Fingerprint_IsStableUppercaseSha256Hex()
    {
        var id = MachineFingerprint.Compute();

        Assert.Matches("^[0-9A-F]{64}$", id);
        Assert.Equal(id, MachineFingerprint.Compute());
    }

    [Fact]
    public void Network_ListsNoLoopbackOrLinkLocal_AndHonoursOwnedPin()
    {
        var interfaces = NetworkUtil.ListLanInterfaces();

        Assert.All(interfaces, i =>
        {
            var ip = IPAddress.Parse(i.Address);
            Assert.False(IPAddress.IsLoopback(ip));
            Assert.False(i.Address.StartsWith("169.254."));
        });
        NetworkUtil.PreferredAddress = interfaces[0].Address;
        Assert.Equal(interfaces[0].Address, NetworkUtil.DetectLanIp());
    }
}
