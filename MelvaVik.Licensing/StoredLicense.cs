using System;

namespace MelvaVik.Licensing;

/// <summary>
/// The activation saved on this machine by LicenseCache.
/// </summary>
public sealed record StoredLicense
{
    public string Email { get; init; } = "";
    public string Jwt { get; init; } = "";
    public DateTimeOffset JwtExpiresAt { get; init; }
    public string Plan { get; init; } = "";
    public DateTimeOffset ActivatedAt { get; init; }
}
