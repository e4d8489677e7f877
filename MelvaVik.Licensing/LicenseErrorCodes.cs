/*
 * Lowercase snake_case string constants that name license failure reasons, such as invalid or
 * expired codes and tokens, revoked entitlements or machines, an exceeded machine limit, email
 * mismatch and rate limiting.
 */
namespace MelvaVik.Licensing;

public static class LicenseErrorCodes
{
    public const string Unknown = "unknown";
    public const string NoEntitlement = "no_entitlement";
    public const string CodeInvalid = "code_invalid";
    public const string CodeExpired = "code_expired";
    public const string EntitlementRevoked = "entitlement_revoked";
    public const string MachineLimitExceeded = "machine_limit_exceeded";
    public const string MachineRevoked = "machine_revoked";
    public const string TokenExpired = "token_expired";

    public const string TokenInvalid = "token_invalid";
    public const string EmailMismatch = "email_mismatch";

    public const string RateLimited = "rate_limited";
}
