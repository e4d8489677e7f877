using MelvaVik.Server.Campaigns;
using MelvaVik.Shared.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace MelvaVik.Tests;

public sealed class TargetProtectionTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private string AllowlistPath => Path.Combine(_dir, "allowlist.json");

    public void Dispose() => Directory.Delete(_dir, true);

    private TargetProtection Open() => new(
        new ConfigurationBuilder().AddInMemoryCollection([new("Server:AllowlistPath", AllowlistPath)]).Build(),
        NullLogger<TargetProtection>.Instance);

    [Fact]
    public void AllowedHost_SurvivesANewInstanceOnTheSameFile()
    {
        var host = TargetProtection.ExtractHostname("https://Target.Example:8443/load?x=1");
        Open().Allow(host);

        var reopened = Open();

        Assert.Equal("target.example", host);
        Assert.True(reopened.IsAllowed("TARGET.example"));
        Assert.Equal(["target.example"], reopened.ListAllowed());
        Assert.False(reopened.IsAllowed("other.example"));
    }

    [Fact]
    public void LoopbackAlwaysAllowed_EmptyRefused_BareHostKept()
    {
        var protection = Open();

        Assert.True(protection.IsAllowed("LOCALHOST"));
        Assert.True(protection.IsAllowed(TargetProtection.ExtractHostname("http://127.0.0.1:5000/")));
        Assert.True(protection.IsAllowed(TargetProtection.ExtractHostname("http://[::1]:5000/")));
        Assert.False(protection.IsAllowed(""));
        Assert.Equal("bare.example", TargetProtection.ExtractHostname("bare.example"));
        Assert.Empty(protection.ListAllowed());
    }

    [Fact]
    public void UnreadableFile_LeavesOnlyLoopbackAllowed()
    {
        File.WriteAllText(AllowlistPath, "[\"target.example\"");

        var protection = Open();

        Assert.False(protection.IsAllowed("target.example"));
        Assert.True(protection.IsAllowed("::1"));
    }
}

public sealed class CircuitBreakerTests
{
    [Fact]
    public void FirstSnapshotAndShortWindows_NeverTrip()
    {
        var breaker = new CircuitBreaker();

        Assert.False(breaker.ShouldTrip(new("c", 0, 0)));
        Assert.False(breaker.ShouldTrip(new("c", 10_000, 10_000)));
    }

    [Fact]
    public async Task AfterFiveSeconds_TripsAboveThirtyPercentOfEnoughRequests()
    {
        var breaker = new CircuitBreaker();
        foreach (var id in new[] { "above", "exact", "few", "reset" })
            breaker.ShouldTrip(new TopStatsSnapshot(id, 0, 0));
        breaker.Reset("reset");

        await Task.Delay(TimeSpan.FromSeconds(5.2));

        Assert.True(breaker.ShouldTrip(new("above", 250, 80)));
        Assert.False(breaker.ShouldTrip(new("exact", 1000, 300)));
        Assert.False(breaker.ShouldTrip(new("few", 199, 199)));
        Assert.False(breaker.ShouldTrip(new("reset", 250, 80)));
    }
}
