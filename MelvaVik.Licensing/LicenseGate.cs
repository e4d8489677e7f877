using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace MelvaVik.Licensing;

/// <summary>
/// The single type each app holds. Answers "is this machine allowed
/// to use MelvaVik right now?" and handles the activation flow.
/// </summary>
/// <remarks>
/// Three possible states:
/// 1. No license on disk → must activate (email + emailed activation code).
/// 2. License on disk, JWT verifies and is not close to expiry → allow.
/// 3. License on disk, JWT rejected or nearly expired → refresh via heartbeat;
///    the server's answer decides between allow, block and re-activation.
/// </remarks>
public sealed class LicenseGate
{
    private readonly LicenseCache _store;
    private readonly LicenseClient _client;
    private readonly LicenseTokenValidator _validator;
    private readonly string _appKind;
    private readonly ILogger<LicenseGate>? _logger;

    public LicenseGate(string appKind, LicenseCache? store = null, LicenseClient? client = null,
        LicenseTokenValidator? validator = null, ILogger<LicenseGate>? logger = null)
    {
        _appKind = appKind;
        _store = store ?? new LicenseCache(null);
        _client = client ?? new LicenseClient(null, null);
        _validator = validator ?? new LicenseTokenValidator(null);
        _logger = logger;
    }

    /// <summary>
    /// Reads the store on every access and returns null when no license has been saved.
    /// </summary>
    public StoredLicense? Current => _store.Load();

    /// <summary>
    /// Checks the cached license. May silently refresh over the network.
    /// Returns a result the UI can drive an activation dialog off.
    /// </summary>
    public async Task<GateResult> CheckAsync(CancellationToken ct = default)
    {
        var stored = _store.Load();
        if (stored == null)
            return GateResult.NeedsActivation("No license on this machine yet.");

        // Recomputed on every check, so a change of user or host name shows up as a machine_id
        // mismatch and forces a heartbeat.
        var fingerprint = MachineFingerprint.Compute();

        // Null covers a bad signature, an expired token, the wrong issuer or audience, and a token
        // bound to another machine.
        var local = _validator.Validate(stored.Jwt, fingerprint);
        // Five-minute margin: a token expiring at 10:04 and checked at 10:00 is refreshed now
        // rather than trusted.
        if (local != null && local.ExpiresAt > DateTime.UtcNow.AddMinutes(5))
            return GateResult.Allowed(stored);

        _logger?.LogInformation("License JWT stale; refreshing via heartbeat");
        var refresh = await _client.HeartbeatAsync(
            new HeartbeatRequest(stored.Email, fingerprint, NetworkUtil.DetectLanIp()),
            ct);

        // Email, Plan and ActivatedAt carry over. Only the token and its expiry change.
        if (refresh.Success && refresh.Value != null)
        {
            var updated = stored with
            {
                Jwt = refresh.Value.Jwt,
                JwtExpiresAt = refresh.Value.ExpiresAt
            };
            _store.Save(updated);
            return GateResult.Allowed(updated);
        }

        // Unlike TouchAsync, the cache is kept here, and any error code not listed blocks the app
        // rather than letting it through.
        return refresh.ErrorCode switch
        {
            "entitlement_revoked" =>
                GateResult.Blocked("Your purchase was revoked. Contact support@vendor.example."),
            "machine_revoked" =>
                GateResult.Blocked("This machine's activation was revoked from the customer portal."),
            "no_entitlement" =>
                GateResult.NeedsActivation("Server doesn't see a purchase for this email anymore. Reactivate or contact support."),
            _ =>
                GateResult.Blocked($"License heartbeat failed: {refresh.ErrorMessage}")
        };
    }

    /// <summary>
    /// Trimmed so the address matches the one ActivateAsync stores and later heartbeats send.
    /// </summary>
    public Task<LicenseCallResult<RequestActivationCodeResponse>> RequestActivationCodeAsync(
        string email, CancellationToken ct = default)
        => _client.RequestActivationCodeAsync(new RequestActivationCodeRequest(email.Trim()), ct);

    public async Task<GateResult> ActivateAsync(string email, string code, CancellationToken ct = default)
    {
        var fingerprint = MachineFingerprint.Compute();
        // The fingerprint sent here is the machine_id the returned token must carry for Validate
        // to accept it on this machine.
        var request = new ActivateRequest(
            email.Trim(),
            code.Trim(),
            fingerprint,
            Environment.MachineName,
            System.Runtime.InteropServices.RuntimeInformation.OSDescription,
            _appKind,
            NetworkUtil.DetectLanIp());

        var call = await _client.ActivateAsync(request, ct);
        // A failed activation leaves any previously saved license untouched.
        if (!call.Success || call.Value == null)
            return GateResult.Blocked(call.ErrorMessage ?? "Activation failed.");

        var stored = new StoredLicense
        {
            Email = email.Trim(),
            Jwt = call.Value.Jwt,
            JwtExpiresAt = call.Value.ExpiresAt,
            Plan = call.Value.Plan,
            ActivatedAt = DateTimeOffset.UtcNow
        };
        _store.Save(stored);
        return GateResult.Allowed(stored);
    }

    /// <summary>
    /// Only removes the local copy. No server call is made, so the server still lists the
    /// activation.
    /// </summary>
    public void SignOut() => _store.Clear();

    /// <summary>
    /// Heartbeat the license while the app is open so the server sees this
    /// machine's LAN IP for the admin/worker pairing flow, AND so we can learn
    /// when a revoke/uninstall has zapped our activation. Caller should ignore
    /// <see cref="TouchResult.TransientError"/> — network blips are fine.
    ///
    /// On <see cref="TouchResult.RevokedOrMissing"/> the local cache is wiped,
    /// so the next CheckAsync returns NeedsActivation and the UI's existing
    /// re-prompt logic kicks in. The offline-survival JWT means we don't refuse
    /// service while the server is genuinely unreachable — only when the server
    /// has explicitly told us this activation is gone.
    /// </summary>
    public async Task<TouchResult> TouchAsync(CancellationToken ct = default)
    {
        var stored = _store.Load();
        if (stored == null)
            return TouchResult.NoLicense;

        var fingerprint = MachineFingerprint.Compute();
        var call = await _client.HeartbeatAsync(
            new HeartbeatRequest(stored.Email, fingerprint, NetworkUtil.DetectLanIp()),
            ct);

        // A successful touch also replaces the token, which keeps the offline window current while
        // the app stays open.
        if (call.Success && call.Value != null)
        {
            var updated = stored with
            {
                Jwt = call.Value.Jwt,
                JwtExpiresAt = call.Value.ExpiresAt
            };
            _store.Save(updated);
            return TouchResult.Ok;
        }

        // machine_revoked, entitlement_revoked and no_entitlement are the
        // "you no longer have a license" signals; everything else is treated
        // as transient so a flaky link doesn't bounce users out of the app.
        var hardFailure = call.ErrorCode is "machine_revoked" or "entitlement_revoked" or "no_entitlement";
        if (hardFailure)
        {
            _logger?.LogError("License touch returned {Code}: {Msg}. Clearing local activation.",
                call.ErrorCode, call.ErrorMessage);
            _store.Clear();
            return TouchResult.RevokedOrMissing;
        }

        return TouchResult.TransientError;
    }
}
