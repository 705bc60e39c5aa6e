// Stand-in for the Windows registry on a non-Windows host. Each key is a folder under
// REGISTRY_STAND_IN_DIR (else LocalApplicationData/RegistryStandIn) and its values live in that
// folder's values.json, with Windows' semantics for the calls the suite makes.
using System.Text.Json;

namespace Microsoft.Win32;

public static class Registry
{
    public static readonly RegistryKey CurrentUser = new("HKEY_CURRENT_USER", true);
}

public sealed class RegistryKey : IDisposable
{
    private static readonly object FileLock = new();
    private readonly string _path;
    private readonly bool _writable;

    internal RegistryKey(string path, bool writable)
    {
        _path = path;
        _writable = writable;
    }

    private static string Root =>
        Environment.GetEnvironmentVariable("REGISTRY_STAND_IN_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RegistryStandIn");

    private string Child(string name) => _path + "\\" + name.Trim('\\');

    private static string Folder(string path) =>
        Path.Combine(new[] { Root }.Concat(path.Split('\\', StringSplitOptions.RemoveEmptyEntries)).ToArray());

    private string ValuesFile => Path.Combine(Folder(_path), "values.json");

    /// <summary>Null when the key does not exist.</summary>
    public RegistryKey? OpenSubKey(string name, bool writable = false)
    {
        var path = Child(name);
        return Directory.Exists(Folder(path)) ? new RegistryKey(path, writable) : null;
    }

    public RegistryKey CreateSubKey(string subkey, bool writable = true)
    {
        var path = Child(subkey);
        Directory.CreateDirectory(Folder(path));
        return new RegistryKey(path, writable);
    }

    private Dictionary<string, string> ReadValues()
    {
        return File.Exists(ValuesFile)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ValuesFile)) ?? new()
            : new Dictionary<string, string>();
    }

    private void WriteValues(Dictionary<string, string> values)
    {
        if (!_writable)
            throw new UnauthorizedAccessException("Cannot write to the registry key.");
        Directory.CreateDirectory(Folder(_path));
        File.WriteAllText(ValuesFile, JsonSerializer.Serialize(values));
    }

    /// <summary>Null when the value does not exist.</summary>
    public object? GetValue(string? name)
    {
        lock (FileLock)
        {
            return ReadValues().TryGetValue(name ?? "", out var value) ? value : null;
        }
    }

    public void SetValue(string? name, object value)
    {
        lock (FileLock)
        {
            var values = ReadValues();
            // Values are stored and read back as invariant-culture strings, so an int set here
            // returns from GetValue as a string, where Windows keeps it as a DWORD and returns an
            // int.
            values[name ?? ""] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
            WriteValues(values);
        }
    }

    /// <summary>Throws ArgumentException when the value does not exist, as on Windows.</summary>
    public void DeleteValue(string name)
    {
        lock (FileLock)
        {
            var values = ReadValues();
            if (!values.Remove(name))
                throw new ArgumentException("No value exists with that name.", nameof(name));
            WriteValues(values);
        }
    }

    public void Close() => Dispose();

    /// <summary>
    /// Does nothing, so the key still works after it, whereas a closed Windows key throws
    /// ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
    }
}
