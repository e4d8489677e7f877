namespace MelvaVik.Licensing;

/// <summary>
/// What LicenseGate decided; License is set only when the app is allowed.
/// </summary>
public sealed record GateResult(GateStatus Status, string Message, StoredLicense? License)
{
    public static GateResult Allowed(StoredLicense license) =>
        new(GateStatus.Allowed, $"Licensed to {license.Email}.", license);

    public static GateResult NeedsActivation(string message) => new(GateStatus.NeedsActivation, message, null);

    public static GateResult Blocked(string message) => new(GateStatus.Blocked, message, null);
}
