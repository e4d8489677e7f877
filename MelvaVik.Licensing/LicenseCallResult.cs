namespace MelvaVik.Licensing;

/// <summary>
/// The outcome of one licence server call: Value on success, else the server's error code and
/// message (LicenseErrorCodes.Unknown when the server could not be reached or understood).
/// </summary>
public sealed record LicenseCallResult<T>(bool Success, T? Value, string? ErrorCode, string? ErrorMessage);
