using System.Collections.Concurrent;
using System.Text.Json;

namespace MelvaVik.Server.Campaigns;

/// <summary>
/// Защита от направления нагрузки не на целевой сервер.
/// Разрешено только то, что явно добавлено —
/// localhost/loopback и все хосты из сохранённого allowlist-файла.
/// </summary>
public sealed class TargetProtection
{
    /// <summary>
    /// Matched as whole strings, ignoring case, whatever the file holds.
    /// </summary>
    private static readonly HashSet<string> AlwaysAllowed = new(StringComparer.OrdinalIgnoreCase)
    {
        "localhost", "127.0.0.1", "::1", "0.0.0.0",
    };

    private readonly string _path;
    private readonly ILogger<TargetProtection> _logger;
    private readonly ConcurrentDictionary<string, byte> _hosts = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _saveLock = new();

    public TargetProtection(IConfiguration cfg, ILogger<TargetProtection> logger)
    {
        // Относительный путь разрешается от каталога приложения, а не от
        // CWD — иначе запуск из разных cwd смотрел бы в разные файлы allowlist.
        var rel = cfg.GetValue<string>("Server:AllowlistPath", "target-allowlist.json")
            ?? "target-allowlist.json";
        _path = Path.IsPathRooted(rel)
            ? rel
            : Path.Combine(AppContext.BaseDirectory, rel);
        _logger = logger;
        Load();
    }

    private void Load()
    {
        try
        {
            // Without a file, only the loopback names are allowed.
            if (!File.Exists(_path)) return;
            // A JSON null yields an empty list; a read or parse error is only logged and the
            // server starts anyway.
            var hosts = JsonSerializer.Deserialize<List<string>>(File.ReadAllText(_path)) ?? new();
            foreach (var h in hosts) _hosts.TryAdd(h, 0);
            _logger.LogInformation("Target allowlist loaded ({Count} hosts) from {Path}", _hosts.Count, _path);
        }
        catch (Exception ex) { _logger.LogWarning(ex, "Failed to load target allowlist"); }
    }

    private void Save()
    {
        // Запись сериализует весь текущий набор под _saveLock, чтобы
        // параллельные вызовы не затирали друг друга устаревшим снимком.
        lock (_saveLock)
        {
            // A failed write is only logged; the host stays allowed in memory but is gone after
            // restart.
            try { File.WriteAllText(_path, JsonSerializer.Serialize(_hosts.Keys.ToList())); }
            catch (Exception ex) { _logger.LogWarning(ex, "Failed to persist target allowlist"); }
        }
    }

    public bool IsAllowed(string hostname)
    {
        if (string.IsNullOrEmpty(hostname)) return false;
        if (AlwaysAllowed.Contains(hostname)) return true;
        return _hosts.ContainsKey(hostname);
    }

    public void Allow(string hostname)
    {
        if (string.IsNullOrWhiteSpace(hostname)) return;
        // Only a newly added host rewrites the file; repeats change nothing.
        if (_hosts.TryAdd(hostname, 0))
        {
            _logger.LogInformation("Target allowlist: added {Host}", hostname);
            Save();
        }
    }

    /// <summary>
    /// Returns a copy and leaves out the always-allowed names.
    /// </summary>
    public IReadOnlyList<string> ListAllowed() => _hosts.Keys.ToList();

    /// <summary>
    /// Из URL извлекается хост: передаётся
    /// «http://host:port/path», а в allowlist хосты лежат голой строкой.
    /// </summary>
    public static string ExtractHostname(string url)
        => Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.DnsSafeHost : url;
}
