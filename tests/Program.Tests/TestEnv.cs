using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests;

/// <summary>Per-test folders for the places the code writes to (home, app data, registry stand-in).</summary>
public static class TestEnv
{
    public static string NewTempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "pt-" + Guid.NewGuid().ToString("N")[..12]);
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Points LocalApplicationData and the registry stand-in at fresh folders.</summary>
    public static string UseFreshUserData()
    {
        var dir = NewTempDir();
        // LocalApplicationData is "" on Linux unless the folder exists.
        Directory.CreateDirectory(Path.Combine(dir, "appdata"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "appdata"));
        Environment.SetEnvironmentVariable("REGISTRY_STAND_IN_DIR", Path.Combine(dir, "registry"));
        return dir;
    }

    /// <summary>Points the WMI stand-in at a machine description written into dir.</summary>
    public static void UseWmi(string dir, string json)
    {
        var file = Path.Combine(dir, "wmi.json");
        // Written whole and then moved, so a scan running meanwhile never reads half a file.
        File.WriteAllText(file + ".new", json);
        File.Move(file + ".new", file, overwrite: true);
        Environment.SetEnvironmentVariable("WMI_STAND_IN_FILE", file);
    }

    /// <summary>
    /// A one-request HTTP server on loopback: it answers with the given body and hands back the
    /// request line it received.
    /// </summary>
    public static (int Port, Task<string> RequestLine) ServeOnce(string body)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var request = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var requestLine = await reader.ReadLineAsync() ?? "";
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
            {
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            var head = $"HTTP/1.1 200 OK\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
            await stream.WriteAsync(bytes);
            listener.Stop();
            return requestLine;
        });
        return (port, request);
    }

    /// <summary>
    /// Builds the C source into a shared library with the machine's C compiler and has the
    /// assembly's calls into the Windows DLL of that name (e.g. "kernel32") land in it.
    /// </summary>
    public static IntPtr UseNativeLibrary(string name, string source, Assembly caller)
    {
        var dir = NewTempDir();
        File.WriteAllText(Path.Combine(dir, name + ".c"), source);
        using (var cc = Process.Start("cc", ["-shared", "-fPIC", "-o", Path.Combine(dir, name + ".so"), Path.Combine(dir, name + ".c")]))
        {
            cc.WaitForExit();
            Assert.Equal(0, cc.ExitCode);
        }
        var library = NativeLibrary.Load(Path.Combine(dir, name + ".so"));
        NativeLibrary.SetDllImportResolver(caller, (dll, _, _) => dll == name + ".dll" ? library : IntPtr.Zero);
        return library;
    }
}
