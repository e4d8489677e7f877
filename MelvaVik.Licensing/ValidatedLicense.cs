using System;

namespace MelvaVik.Licensing;

/// <summary>
/// The claims of a token that LicenseTokenValidator accepted. ExpiresAt is in UTC.
/// </summary>
public sealed record ValidatedLicense(
    string Subject,
    string Email,
    string MachineId,
    string Plan,
    DateTime ExpiresAt);
