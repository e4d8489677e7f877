using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MelvaVik.Licensing;

/// <summary>
/// Helpers for picking the right NIC on machines with multiple (Wi-Fi + Ethernet +
/// Hyper-V switch...). Old code grabbed the first non-loopback IPv4, which routinely
/// landed on a switch address the other machine couldn't reach.
/// </summary>
public static class NetworkUtil
{
    /// <summary>
    /// Optional user override: if set and still owned by an active interface,
    /// this address is reported instead of the auto-detected default route.
    /// </summary>
    public static string? PreferredAddress { get; set; }

    /// <summary>
    /// Returns the value the app should report as its LAN address.
    /// Priority: user-pinned address (if still listed and up), then OS default route.
    /// </summary>
    public static string? DetectLanIp()
    {
        if (!string.IsNullOrEmpty(PreferredAddress))
        {
            // Honor the pin only while an active interface still owns it.
            var interfaces = ListLanInterfaces();
            foreach (var nic in interfaces)
                if (nic.Address == PreferredAddress) return PreferredAddress;
        }
        // Null when no IPv4 route exists. Callers pass that null on as the reported address.
        return AutoDetect();
    }

    /// <summary>
    /// Auto-detect: open a UDP socket toward a routable public IP (no packet is
    /// sent) and read the local endpoint the OS picked. This returns the address
    /// that wins the default-route race, not whichever NIC was enumerated first.
    /// </summary>
    public static string? AutoDetect()
    {
        try
        {
            // IPv4 only, so a machine without an IPv4 route throws on Connect and gets null.
            using var sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // 8.8.8.8 is only a routing target — no traffic is sent on this socket.
            sock.Connect("8.8.8.8", 53);
            if (sock.LocalEndPoint is IPEndPoint ep)
                return ep.Address.ToString();
        }
        catch
        {
            // Routing table empty or firewall blocked the probe; caller falls back.
        }

        return null;
    }

    /// <summary>
    /// Enumerate every active IPv4 NIC for the UI picker. Sorted by preference:
    /// physical NICs over switch/virtual adapters, so the auto-pick is usually right.
    /// </summary>
    public static IReadOnlyList<LanInterface> ListLanInterfaces()
    {
        var list = new List<LanInterface>();
        try
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up) continue;
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                // VPN and tunnel adapters are left out of the picker.
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;

                IPInterfaceProperties props;
                try { props = nic.GetIPProperties(); }
                catch { continue; }

                foreach (var ua in props.UnicastAddresses)
                {
                    if (ua.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    var addr = ua.Address.ToString();
                    if (addr.StartsWith("169.254.")) continue;    // link-local, never useful
                    if (addr == "0.0.0.0" || addr == "127.0.0.1") continue;

                    list.Add(new LanInterface(
                        Name: nic.Name,
                        Description: nic.Description,
                        Address: addr,
                        InterfaceType: nic.NetworkInterfaceType.ToString()));
                }
            }
        }
        catch
        {
            // NetworkInterface enumeration can throw on locked-down boxes; one fallback row beats zero rows.
            var auto = AutoDetect();
            // If enumeration throws partway, rows already added stay alongside this auto row.
            if (auto != null) list.Add(new LanInterface("auto", "Auto-detected", auto, "Unknown"));
        }

        // Promote physical NICs over switch/virtual adapters.
        list.Sort((a, b) => Rank(a).CompareTo(Rank(b)));
        return list;
    }

    /// <summary>Lower = preferred.</summary>
    private static int Rank(LanInterface i)
    {
        // The order of the checks matters. "Hyper-V Virtual Ethernet Adapter" contains "ethernet"
        // but hits the virtual test first and scores 30.
        var d = (i.Description + " " + i.InterfaceType).ToLowerInvariant();
        if (d.Contains("hyper-v") || d.Contains("vmware") || d.Contains("virtualbox") ||
            d.Contains("vethernet")) return 30;
        if (d.Contains("wireless") || d.Contains("wifi") || d.Contains("802.11")) return 20;
        if (d.Contains("ethernet") || d.Contains("gigabit") || d.Contains("realtek") ||
            d.Contains("intel")) return 10;
        // Unrecognised adapters, including the auto-detected fallback row, rank 25: after Wi-Fi
        // and before virtual switches.
        return 25;
    }
}
