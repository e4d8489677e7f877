/*
 * Holds a fixed key identifier and a PEM-encoded public key as compile-time constants, which are
 * used to verify license tokens.
 */
namespace MelvaVik.Licensing;

/// <summary>
/// Public signing key for verifying license tokens.
/// </summary>
public static class EmbeddedSigningKey
{
    /// <summary>
    /// This identifier belongs with the key below, and because it is const, its value is compiled
    /// into any assembly that references it.
    /// </summary>
    public const string KeyId = "key-1";

    public const string PublicKeyPem = """
-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAsYsYJunANl1Ry7pkQX+y
omWdG+CBM2qIUTenfgNX/quBwhJFB7GopRfqIABw0d43yRzwxQgUVdafjHeIHimT
Ni6oeU+LN8tmHfGe0811AJyT3rXZLy7KaG9WQdqN2umtwaT7KBk7flIV3r7UTbr/
6Q62HBvdJhdtFmXtrj29BTc9XTxKNRATEUMjZMgp47dBWGI94HbKbSETMS8JZTwJ
Nk5GwPm52ZQiTfBW1x2qL4ufaBQRAiAr3hyLd3E27vwoR1srjTApi/Ib09mouR+n
7JoTQGCD5okvZTjlWaGaNIedo+X9IYWTcEJUxIAbvn0R7um/8yBjxGVXbgDprc1F
cQIDAQAB
-----END PUBLIC KEY-----
""";
}
