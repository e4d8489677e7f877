using System;
using System.Collections.Generic;

namespace MelvaVik.Licensing;

/// <summary>
/// Client → License Server heartbeat. The MachineId is an opaque
/// identifier the client picks.
/// </summary>
public sealed record HeartbeatRequest(
    string Email,
    string MachineId,
    string? LanIp = null);

/// <summary>
/// Client → License Server. Asks for the list of admin hosts instead of
/// typing the admin URL manually.
/// </summary>
public sealed record DiscoverAdminsRequest(
    string Email,
    string MachineId);

/// <summary>
/// License Server → client. List of hosts advertising themselves as
/// MelvaVik admins.
/// </summary>
public sealed record DiscoverAdminsResponse(
    IReadOnlyList<AdminInfo> Admins);

/// <summary>
/// One entry of DiscoverAdminsResponse. LastSeenAt is nullable, so a host can be listed with no
/// recorded sighting.
/// </summary>
public sealed record AdminInfo(
    string MachineId,
    string Hostname,
    string LanIp,
    int Port,
    DateTimeOffset? LastSeenAt);

/// <summary>
/// License Server → client, response to HeartbeatRequest. Carries the JWT
/// and its expiry.
/// </summary>
public sealed record HeartbeatResponse(
    string Jwt,
    DateTimeOffset ExpiresAt);

/// <summary>
/// Renews an access token: carries a JWT issued earlier together with the client's MachineId.
/// </summary>
public sealed record RefreshRequest(
    string Jwt,
    string MachineId);

/// <summary>
/// Same shape as HeartbeatResponse: the renewed JWT and its expiry.
/// </summary>
public sealed record RefreshResponse(
    string Jwt,
    DateTimeOffset ExpiresAt);

/// <summary>
/// Standard error envelope.
/// </summary>
public sealed record LicenseError(string Code, string Message);

/// <summary>
/// Client → License Server. Asks for an activation code to be emailed to this address.
/// </summary>
public sealed record RequestActivationCodeRequest(string Email);

/// <summary>
/// License Server → client, response to RequestActivationCodeRequest.
/// </summary>
public sealed record RequestActivationCodeResponse;

/// <summary>
/// Client → License Server. Trades the emailed code for a JWT bound to MachineId.
/// </summary>
public sealed record ActivateRequest(
    string Email,
    string Code,
    string MachineId,
    string Hostname,
    string Os,
    string AppKind,
    string? LanIp);

/// <summary>
/// License Server → client, response to ActivateRequest.
/// </summary>
public sealed record ActivateResponse(
    string Jwt,
    DateTimeOffset ExpiresAt,
    string Plan);
