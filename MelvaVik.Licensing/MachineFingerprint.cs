using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace MelvaVik.Licensing;

/// <summary>
/// Computes the stable identifier the server binds this install's activation to.
/// We prefer the OS's own machine GUID (survives reinstalls and hostname changes)
/// and fall back to the hostname and OS platform when the OS GUID is unreadable.
/// Always hashed before leaving the box — we never send the raw value.
/// </summary>
public static class MachineFingerprint
{
    /// <summary>
    /// SHA-256 of "osId|user|host", rendered as 64 uppercase hex characters. Because the user name
    /// is mixed in, each account on one box gets its own machine_id.
    /// </summary>
    public static string Compute()
    {
        var osId = ReadOsMachineId() ?? FallbackMachineId();
        return Hash($"{osId}|{Environment.UserName}|{Environment.MachineName}");
    }

    private static string? ReadOsMachineId()
    {
        try
        {
            // On Windows, a missing or unreadable MachineGuid returns null and goes straight to
            // the fallback. The Linux files are not tried.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return ReadWindowsMachineGuid();

            // Linux/macOS fallback — good enough for dev laptops, not our target platform.
            if (File.Exists("/etc/machine-id"))
                return File.ReadAllText("/etc/machine-id").Trim();
            if (File.Exists("/var/lib/dbus/machine-id"))
                return File.ReadAllText("/var/lib/dbus/machine-id").Trim();
        }
        catch
        {
            // Can't read — fall through to the fallback identifier.
        }
        return null;
    }

    private static string? ReadWindowsMachineGuid()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return null;
        try
        {
            // The platform check above guards the registry access.
            #pragma warning disable CA1416
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid") as string;
            #pragma warning restore CA1416
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Only used when no OS id could be read. The host name then appears twice in the hashed input.
    /// </summary>
    private static string FallbackMachineId()
        => $"fallback:{Environment.MachineName}:{Environment.OSVersion.Platform}";

    private static string Hash(string s)
    {
        var bytes = Encoding.UTF8.GetBytes(s);
        return Convert.ToHexString(SHA256.HashData(bytes));
    }
}
