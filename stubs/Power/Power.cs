// Stand-in for the power supply as Windows reports it (System.Windows.Forms.SystemInformation.
// PowerStatus and Microsoft.Win32.SystemEvents.PowerModeChanged) on a non-Windows host. The line
// status is read from Linux's power-supply class (/sys/class/power_supply): an adapter of type
// "Mains" that is online means Online, adapters all offline mean Offline, no adapter Unknown.
// While PowerModeChanged has handlers, the line status is read every two seconds and a change
// raises StatusChange, as Windows does when the laptop is plugged in or out.
namespace System.Windows.Forms
{
    public enum PowerLineStatus
    {
        Offline = 0,
        Online = 1,
        Unknown = 255,
    }

    public class PowerStatus
    {
        private const string SuppliesFolder = "/sys/class/power_supply";

        internal PowerStatus()
        {
        }

        public PowerLineStatus PowerLineStatus
        {
            get
            {
                var adapters = (Directory.Exists(SuppliesFolder) ? Directory.GetDirectories(SuppliesFolder) : [])
                    .Where(supply => Read(supply, "type") == "Mains").ToList();
                if (adapters.Count == 0)
                    return PowerLineStatus.Unknown;
                return adapters.Any(adapter => Read(adapter, "online") == "1") ? PowerLineStatus.Online : PowerLineStatus.Offline;
            }
        }

        private static string Read(string supply, string name)
        {
            var file = Path.Combine(supply, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
        }
    }

    public static class SystemInformation
    {
        public static PowerStatus PowerStatus => new();
    }
}

namespace Microsoft.Win32
{
    using System.Windows.Forms;

    public enum PowerModes
    {
        Resume = 1,
        StatusChange = 2,
        Suspend = 3,
    }

    public class PowerModeChangedEventArgs(PowerModes mode) : EventArgs
    {
        public PowerModes Mode { get; } = mode;
    }

    public delegate void PowerModeChangedEventHandler(object sender, PowerModeChangedEventArgs e);

    public static class SystemEvents
    {
        private static readonly object Lock = new();
        private static PowerModeChangedEventHandler? powerModeChanged;
        private static Timer? watcher;
        private static PowerLineStatus lineStatus;

        public static event PowerModeChangedEventHandler PowerModeChanged
        {
            add
            {
                lock (Lock)
                {
                    if (watcher == null)
                    {
                        lineStatus = SystemInformation.PowerStatus.PowerLineStatus;
                        watcher = new Timer(_ => WatchLineStatus(), null, 2000, 2000);
                    }
                    powerModeChanged += value;
                }
            }
            remove
            {
                lock (Lock)
                    powerModeChanged -= value;
            }
        }

        private static void WatchLineStatus()
        {
            PowerModeChangedEventHandler? handlers;
            lock (Lock)
            {
                var now = SystemInformation.PowerStatus.PowerLineStatus;
                if (now == lineStatus)
                    return;
                lineStatus = now;
                handlers = powerModeChanged;
            }
            handlers?.Invoke(null!, new PowerModeChangedEventArgs(PowerModes.StatusChange));
        }
    }
}
