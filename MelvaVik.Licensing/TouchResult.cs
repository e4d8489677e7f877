/*
 * Four-valued result, with explicit numeric values from 0 to 3.
 */
namespace MelvaVik.Licensing;

public enum TouchResult
{
    Ok = 0,
    NoLicense = 1,
    TransientError = 2,
    RevokedOrMissing = 3,
}
