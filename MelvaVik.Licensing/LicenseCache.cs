using System;
using System.IO;
using System.Text.Json;

namespace MelvaVik.Licensing;

/// <summary>
/// Keeps the activation on disk as JSON, by default per user in
/// LocalApplicationData/MelvaVik/license.json.
/// </summary>
public sealed class LicenseCache
{
    private readonly string _path;

    public LicenseCache(string? path)
    {
        _path = path ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelvaVik", "license.json");
    }

    /// <summary>
    /// Null when nothing is saved or the file can't be read.
    /// </summary>
    public StoredLicense? Load()
    {
        try
        {
            return File.Exists(_path) ? JsonSerializer.Deserialize<StoredLicense>(File.ReadAllText(_path)) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public void Save(StoredLicense license)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, JsonSerializer.Serialize(license));
    }

    public void Clear()
    {
        if (File.Exists(_path)) File.Delete(_path);
    }
}
