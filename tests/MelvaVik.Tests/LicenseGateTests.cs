using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using MelvaVik.Licensing;

namespace MelvaVik.Tests;

/// <summary>
/// Plays the licence server: it refuses every call with the given status and body, and keeps
/// what it was sent.
/// </summary>
internal sealed class RefusingServer(HttpStatusCode status, string body) : HttpMessageHandler
{
    public static RefusingServer With(string code) =>
        new(HttpStatusCode.Forbidden, JsonSerializer.Serialize(new { code, message = $"server says {code}" }));

    public List<(string Route, JsonElement Body)> Received { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Received.Add((request.RequestUri!.AbsolutePath, JsonDocument.Parse(await request.Content!.ReadAsStringAsync(ct)).RootElement));
        return new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
    }
}

public sealed class LicenseGateTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly LicenseCache _cache;
    private readonly string _lanIp;

    private static readonly StoredLicense Saved = new()
    {
        Email = "ann@example.com", Jwt = "stale.token.value", JwtExpiresAt = DateTimeOffset.UtcNow.AddDays(-1),
        Plan = "pro", ActivatedAt = DateTimeOffset.UtcNow.AddDays(-30)
    };

    public LicenseGateTests()
    {
        _cache = new LicenseCache(Path.Combine(_dir, "license.json"));
        // Pinned as an app's picker would, so that no call reaches the auto-detect probe address.
        _lanIp = NetworkUtil.ListLanInterfaces()[0].Address;
        NetworkUtil.PreferredAddress = _lanIp;
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private LicenseGate Gate(HttpMessageHandler server) =>
        new(AppKinds.Worker, _cache, new LicenseClient("http://licence.test", new HttpClient(server)));

    [Fact]
    public async Task Check_WithoutReadableLicence_NeedsActivationAndAsksNoServer()
    {
        var server = RefusingServer.With(LicenseErrorCodes.NoEntitlement);
        var gate = Gate(server);

        Assert.Equal(GateStatus.NeedsActivation, (await gate.CheckAsync()).Status);
        File.WriteAllText(Path.Combine(_dir, "license.json"), "{ not json");
        Assert.Null(gate.Current);
        Assert.Equal(GateStatus.NeedsActivation, (await gate.CheckAsync()).Status);
        Assert.Empty(server.Received);
    }

    [Theory]
    [InlineData(LicenseErrorCodes.EntitlementRevoked, GateStatus.Blocked)]
    [InlineData(LicenseErrorCodes.MachineRevoked, GateStatus.Blocked)]
    [InlineData(LicenseErrorCodes.NoEntitlement, GateStatus.NeedsActivation)]
    [InlineData(LicenseErrorCodes.RateLimited, GateStatus.Blocked)]
    public async Task Check_RejectedToken_HeartbeatRefusalDecides(string code, GateStatus expected)
    {
        _cache.Save(Saved);
        var server = RefusingServer.With(code);

        var result = await Gate(server).CheckAsync();

        Assert.Equal(expected, result.Status);
        Assert.Null(result.License);
        var (route, body) = Assert.Single(server.Received);
        Assert.Equal("/v1/heartbeat", route);
        Assert.Equal(Saved.Email, body.GetProperty("email").GetString());
        Assert.Equal(MachineFingerprint.Compute(), body.GetProperty("machineId").GetString());
        Assert.Equal(_lanIp, body.GetProperty("lanIp").GetString());
        Assert.Equal(Saved, _cache.Load());
    }

    [Fact]
    public async Task Check_UnreachableServer_BlocksAndKeepsLicence()
    {
        _cache.Save(Saved);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var gate = new LicenseGate(AppKinds.Admin, _cache, new LicenseClient($"http://127.0.0.1:{port}", null));
        var result = await gate.CheckAsync();

        Assert.Equal(GateStatus.Blocked, result.Status);
        Assert.StartsWith("License heartbeat failed: v1/heartbeat", result.Message);
        Assert.Equal(Saved, gate.Current);
    }

    [Fact]
    public async Task Touch_HardRefusalClearsLicence_TransientFailureKeepsIt()
    {
        Assert.Equal(TouchResult.NoLicense, await Gate(RefusingServer.With(LicenseErrorCodes.MachineRevoked)).TouchAsync());

        _cache.Save(Saved);
        var outage = new RefusingServer(HttpStatusCode.ServiceUnavailable, "<html>maintenance</html>");
        Assert.Equal(TouchResult.TransientError, await Gate(outage).TouchAsync());
        Assert.Equal(Saved, _cache.Load());

        Assert.Equal(TouchResult.RevokedOrMissing, await Gate(RefusingServer.With(LicenseErrorCodes.EntitlementRevoked)).TouchAsync());
        Assert.Null(_cache.Load());
    }

    [Fact]
    public async Task Activate_Refused_BlocksWithServerMessageAndKeepsEarlierLicence()
    {
        _cache.Save(Saved);
        var server = RefusingServer.With(LicenseErrorCodes.CodeInvalid);

        var result = await Gate(server).ActivateAsync("  bob@example.com ", " 123456 ");

        Assert.Equal(GateStatus.Blocked, result.Status);
        Assert.Equal("server says code_invalid", result.Message);
        Assert.Equal(Saved, _cache.Load());
        var (route, body) = Assert.Single(server.Received);
        Assert.Equal("/v1/activation/activate", route);
        Assert.Equal("bob@example.com", body.GetProperty("email").GetString());
        Assert.Equal("123456", body.GetProperty("code").GetString());
        Assert.Equal(MachineFingerprint.Compute(), body.GetProperty("machineId").GetString());
        Assert.Equal(AppKinds.Worker, body.GetProperty("appKind").GetString());
        Assert.Equal(_lanIp, body.GetProperty("lanIp").GetString());
    }

    [Fact]
    public async Task RequestCode_SendsTrimmedAddressAndReportsRefusal()
    {
        var server = RefusingServer.With(LicenseErrorCodes.NoEntitlement);

        var call = await Gate(server).RequestActivationCodeAsync(" ann@example.com\n");

        Assert.False(call.Success);
        Assert.Equal(LicenseErrorCodes.NoEntitlement, call.ErrorCode);
        var (route, body) = Assert.Single(server.Received);
        Assert.Equal("/v1/activation/request-code", route);
        Assert.Equal("ann@example.com", body.GetProperty("email").GetString());
    }

    [Fact]
    public void SignOut_ClearsTheStore()
    {
        _cache.Save(Saved);
        var gate = Gate(RefusingServer.With(LicenseErrorCodes.NoEntitlement));
        Assert.Equal(Saved, gate.Current);

        gate.SignOut();

        Assert.Null(gate.Current);
    }
}
