// Uses MelvaVik.Licensing the way an app does: one LicenseGate on the default licence cache,
// talking to the licence server at SERVER_URL.
using MelvaVik.Licensing;

if (args.Length < 2)
    return Usage();

var interfaces = NetworkUtil.ListLanInterfaces();
if (interfaces.Count == 0)
{
    Console.Error.WriteLine("No LAN interface to report; the example needs one.");
    return 1;
}
// Pinned to the top-ranked interface, as the app's picker does, so the auto-detect probe is not used.
NetworkUtil.PreferredAddress = interfaces[0].Address;

var gate = new LicenseGate(AppKinds.Worker, new LicenseCache(null), new LicenseClient(args[0], null));
switch (args[1..])
{
    case ["check"]:
        var result = await gate.CheckAsync();
        Console.WriteLine($"{result.Status}: {result.Message}");
        if (gate.Current is { } saved)
            Console.WriteLine($"Saved licence: {saved.Email}, token expires {saved.JwtExpiresAt:u}");
        break;
    case ["request-code", var email]:
        var call = await gate.RequestActivationCodeAsync(email);
        Console.WriteLine(call.Success ? $"Activation code sent to {email.Trim()}." : $"Refused: {call.ErrorCode}: {call.ErrorMessage}");
        break;
    case ["activate", var email, var code]:
        var activation = await gate.ActivateAsync(email, code);
        Console.WriteLine($"{activation.Status}: {activation.Message}");
        break;
    case ["touch"]:
        Console.WriteLine(await gate.TouchAsync());
        break;
    case ["sign-out"]:
        gate.SignOut();
        Console.WriteLine("Signed out on this machine.");
        break;
    case ["interfaces"]:
        foreach (var nic in interfaces)
            Console.WriteLine($"{nic.Name}\t{nic.Address}\t{nic.InterfaceType}");
        Console.WriteLine($"Reported LAN address: {NetworkUtil.DetectLanIp()}");
        break;
    default:
        return Usage();
}
return 0;

static int Usage()
{
    Console.Error.WriteLine("usage: LicensingExample SERVER_URL check | request-code EMAIL | activate EMAIL CODE | touch | sign-out | interfaces");
    return 2;
}
