using System.Collections.Concurrent;
using MelvaVik.Shared.Contracts;

namespace MelvaVik.Server.Campaigns;

/// <summary>
/// Аварийный выключатель кампейна.
/// Решение — по доле ошибок за окно: > 30%
/// при требовании минимального числа запросов, чтобы не сработать
/// на единичной ошибке после старта.
/// Базовая точка хранится отдельно для каждого кампейна.
/// </summary>
public sealed class CircuitBreaker
{
    private const int WindowSeconds = 5;
    private const double ErrorRateThreshold = 0.30;
    private const long MinRequestsToTrip = 200;

    private readonly record struct Sample(DateTimeOffset At, long Requests, long Errors);

    private readonly ConcurrentDictionary<string, Sample> _baselines = new();

    public bool ShouldTrip(TopStatsSnapshot snap)
    {
        var now = DateTimeOffset.UtcNow;
        var sample = new Sample(now, snap.TotalRequests, snap.TotalErrors);

        if (!_baselines.TryGetValue(snap.CampaignId, out var prev))
        {
            _baselines[snap.CampaignId] = sample;
            return false;
        }
        // The baseline holds until five seconds pass, so each window spans at least five seconds.
        if ((now - prev.At).TotalSeconds < WindowSeconds)
            return false;

        var dReq = snap.TotalRequests - prev.Requests;
        var dErr = snap.TotalErrors - prev.Errors;
        // Advanced even below 200 requests, so quiet windows are dropped, not summed.
        _baselines[snap.CampaignId] = sample;

        if (dReq < MinRequestsToTrip)
            return false;

        // Example: 80 errors in 250 requests gives 0.32 and trips; exactly 30% does not.
        return (double)dErr / dReq > ErrorRateThreshold;
    }

    public void Reset(string campaignId) => _baselines.TryRemove(campaignId, out _);
}
