namespace MelvaVik.Shared.Contracts;

/// <summary>
/// A campaign's running totals at one moment, as the apps pass them to the server.
/// </summary>
public sealed record TopStatsSnapshot(string CampaignId, long TotalRequests, long TotalErrors);
