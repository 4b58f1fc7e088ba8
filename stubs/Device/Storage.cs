// Device stand-in: what the phone gives Essentials for storage. The app data folder is a plain
// folder on this machine; secure storage is a JSON file in that folder.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Sayim.DeviceStandIn;

public sealed class DeviceFileSystem : IFileSystem
{
    public DeviceFileSystem(string appDataDirectory)
    {
        AppDataDirectory = appDataDirectory;
        CacheDirectory = Path.Combine(appDataDirectory, "cache");
        Directory.CreateDirectory(CacheDirectory);
    }

    public string CacheDirectory { get; }
    public string AppDataDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

public sealed class DeviceSecureStorage : ISecureStorage
{
    private readonly string _path;
    private readonly object _lock = new();

    public DeviceSecureStorage(string folder) => _path = Path.Combine(folder, "secure_storage.json");

    public Task<string?> GetAsync(string key)
    {
        lock (_lock) return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
    }

    public Task SetAsync(string key, string value)
    {
        lock (_lock)
        {
            var all = Load();
            all[key] = value;
            Save(all);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (_lock)
        {
            var all = Load();
            var removed = all.Remove(key);
            Save(all);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (_lock) Save(new Dictionary<string, string>());
    }

    private Dictionary<string, string> Load() =>
        File.Exists(_path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new()
            : new();

    private void Save(Dictionary<string, string> all) => File.WriteAllText(_path, JsonSerializer.Serialize(all));
}

public static class DeviceStorage
{
    /// <summary>Hands Essentials the app data folder and secure storage (their setters are internal).</summary>
    public static void Install(string folder)
    {
        Directory.CreateDirectory(folder);
        typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, new object[] { new DeviceFileSystem(folder) });
        typeof(SecureStorage).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, new object[] { new DeviceSecureStorage(folder) });
    }
}
