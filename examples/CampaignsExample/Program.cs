// Joins TargetProtection and CircuitBreaker the way the server does: the generic host gives the
// configuration and the loggers, and both parts come from its service provider as singletons.
using MelvaVik.Server.Campaigns;
using MelvaVik.Shared.Contracts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddSingleton<TargetProtection>().AddSingleton<CircuitBreaker>();
using var host = builder.Build();
var targets = host.Services.GetRequiredService<TargetProtection>();

switch (args.Where(a => !a.StartsWith("--")).ToArray())
{
    case ["allow", var url]:
        var target = TargetProtection.ExtractHostname(url);
        targets.Allow(target);
        Console.WriteLine($"allowed {target}");
        break;
    case ["check", var url]:
        var name = TargetProtection.ExtractHostname(url);
        Console.WriteLine(targets.IsAllowed(name) ? $"{name}: allowed" : $"{name}: refused");
        break;
    case ["list"]:
        foreach (var allowed in targets.ListAllowed())
            Console.WriteLine(allowed);
        break;
    case ["breaker"]:
        var breaker = host.Services.GetRequiredService<CircuitBreaker>();
        while (Console.ReadLine() is { } line)
        {
            switch (line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                case ["reset", var campaign]:
                    breaker.Reset(campaign);
                    Console.WriteLine($"{campaign}: reset");
                    break;
                case [var campaign, var total, var errors] when long.TryParse(total, out var t) && long.TryParse(errors, out var e):
                    Console.WriteLine(breaker.ShouldTrip(new TopStatsSnapshot(campaign, t, e)) ? $"{campaign}: trip" : $"{campaign}: ok");
                    break;
                default:
                    Console.Error.WriteLine($"skipped: {line} (expected CAMPAIGN TOTAL_REQUESTS TOTAL_ERRORS or reset CAMPAIGN)");
                    break;
            }
        }
        break;
    default:
        Console.Error.WriteLine("usage: CampaignsExample allow URL | check URL | list | breaker [--Server:AllowlistPath=FILE]");
        return 2;
}
return 0;
