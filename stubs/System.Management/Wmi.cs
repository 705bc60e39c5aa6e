// Stand-in for WMI (the System.Management package) on a non-Windows host. A search answers the WQL
// the suite sends, SELECT a,b|* FROM Class [WHERE Prop = "v"], in the scope given (root\CIMV2 when
// none, or e.g. root\WMI) from the JSON file named by WMI_STAND_IN_FILE, which maps namespace →
// class → list of instances, each an object of property values:
//   { "root\\CIMV2": { "Win32_BIOS": [ { "SerialNumber": "X1" } ] } }
// Namespace, class and property names match ignoring case, as in WMI. Values come back with the CLR
// types WMI gives: a string as string, true/false as bool, an integer as uint (else ulong; a
// negative one as int, else long), any other number as double, an array as an array of its
// elements' type (string[], uint[]...), null as null. A namespace or class the file leaves out has
// no instances (a machine without such a device); a property a query selects and an instance lacks
// reads null. A missing file, a query of another form, or a property the object does not hold
// throws ManagementException.
// Two methods are answered, as the devices do, by writing into the file: WmiSetBrightness(Timeout,
// Brightness) on a root\WMI WmiMonitorBrightnessMethods instance (the laptop display) writes
// Brightness into the CurrentBrightness of the WmiMonitorBrightness instance of the same
// InstanceName; SetChargeLimit(Level) on a root\WMI SmartChargerFirmware instance (the battery
// charger) writes Level into that instance's ChargeLimit, so a later query reads it back.
// Any other method throws ManagementException.
using System.Collections;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace System.Management;

public class ManagementException : SystemException
{
    public ManagementException(string message) : base(message)
    {
    }
}

public class ManagementObjectSearcher : IDisposable
{
    private static readonly Regex Wql = new(
        @"^\s*SELECT\s+(?<select>\*|\w+(\s*,\s*\w+)*)\s+FROM\s+(?<class>\w+)" +
        @"(\s+WHERE\s+(?<where>\w+)\s*=\s*(""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s""']+)))?\s*$",
        RegexOptions.IgnoreCase);

    private readonly string _scope;
    private readonly string _query;

    public ManagementObjectSearcher(string queryString) : this(@"root\CIMV2", queryString)
    {
    }

    public ManagementObjectSearcher(string scope, string queryString)
    {
        _scope = scope;
        _query = queryString;
    }

    public ManagementObjectCollection Get()
    {
        var query = Wql.Match(_query);
        if (!query.Success)
            throw new ManagementException($"Invalid query: {_query}");

        var file = Environment.GetEnvironmentVariable("WMI_STAND_IN_FILE");
        if (string.IsNullOrEmpty(file) || !File.Exists(file))
            throw new ManagementException($"WMI_STAND_IN_FILE names no file: '{file}'");

        using var document = JsonDocument.Parse(File.ReadAllText(file));
        var ns = Member(document.RootElement, _scope.TrimStart('\\', '.'));
        var instances = ns is { } found ? Member(found, query.Groups["class"].Value) : null;

        var where = query.Groups["where"];
        var select = query.Groups["select"].Value;
        var objects = new List<ManagementBaseObject>();
        foreach (var instance in instances?.EnumerateArray().ToArray() ?? [])
        {
            var values = instance.EnumerateObject()
                .ToDictionary(p => p.Name, p => ToClr(p.Value), StringComparer.OrdinalIgnoreCase);
            var instanceName = values.GetValueOrDefault("InstanceName");
            if (where.Success && !(values.TryGetValue(where.Value, out var actual) && string.Equals(
                    Convert.ToString(actual, CultureInfo.InvariantCulture), query.Groups["value"].Value,
                    StringComparison.OrdinalIgnoreCase)))
                continue;

            if (select != "*")
                values = select.Split(',').Select(name => name.Trim()).ToDictionary(name => name,
                    name => values.GetValueOrDefault(name), StringComparer.OrdinalIgnoreCase);
            objects.Add(new ManagementObject(values, query.Groups["class"].Value, instanceName));
        }

        return new ManagementObjectCollection(objects);
    }

    public void Dispose()
    {
    }

    private static JsonElement? Member(JsonElement parent, string name) =>
        parent.EnumerateObject().Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            .Select(p => (JsonElement?)p.Value).FirstOrDefault();

    private static object? ToClr(JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.String: return value.GetString();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            case JsonValueKind.Number:
                if (value.TryGetUInt32(out var u)) return u;
                if (value.TryGetUInt64(out var ul)) return ul;
                if (value.TryGetInt32(out var i)) return i;
                if (value.TryGetInt64(out var l)) return l;
                return value.GetDouble();
            case JsonValueKind.Array:
                var items = value.EnumerateArray().Select(ToClr).ToArray();
                var types = items.Select(item => item?.GetType()).Distinct().ToList();
                var array = Array.CreateInstance(types.Count > 1 ? typeof(object) : types.FirstOrDefault() ?? typeof(string), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            default: return null;
        }
    }
}

public class ManagementObjectCollection : IEnumerable
{
    private readonly List<ManagementBaseObject> _objects;

    internal ManagementObjectCollection(List<ManagementBaseObject> objects)
    {
        _objects = objects;
    }

    public int Count => _objects.Count;

    public IEnumerator<ManagementBaseObject> GetEnumerator() => _objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class ManagementBaseObject
{
    internal ManagementBaseObject(Dictionary<string, object?> values)
    {
        Properties = new PropertyDataCollection(values);
    }

    public PropertyDataCollection Properties { get; }

    public object this[string propertyName] => Properties[propertyName].Value;
}

public class ManagementObject : ManagementBaseObject
{
    private readonly string _class;
    private readonly object? _instanceName;

    internal ManagementObject(Dictionary<string, object?> values, string className, object? instanceName) : base(values)
    {
        _class = className;
        _instanceName = instanceName;
    }

    public object? InvokeMethod(string methodName, object[] args)
    {
        // Method class and name → the class and property it writes, and the argument written.
        (string Class, string Method, int Arguments, string Target, string Property, int Value)[] methods =
        [
            ("WmiMonitorBrightnessMethods", "WmiSetBrightness", 2, "WmiMonitorBrightness", "CurrentBrightness", 1),
            ("SmartChargerFirmware", "SetChargeLimit", 1, "SmartChargerFirmware", "ChargeLimit", 0),
        ];
        var method = methods.FirstOrDefault(m => m.Class.Equals(_class, StringComparison.OrdinalIgnoreCase) &&
            m.Method.Equals(methodName, StringComparison.OrdinalIgnoreCase) && m.Arguments == args.Length);
        if (method.Class is null)
            throw new ManagementException($"Method not found: {_class}.{methodName}");

        var file = Environment.GetEnvironmentVariable("WMI_STAND_IN_FILE")!;
        var root = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
        var targets = Member(root, @"root\WMI") is JsonObject ns ? Member(ns, method.Target) as JsonArray : null;
        foreach (var target in targets?.OfType<JsonObject>() ?? [])
        {
            if (Equals(Member(target, "InstanceName")?.GetValue<string>(), _instanceName))
                target[Member(target, method.Property)?.GetPropertyName() ?? method.Property] = Convert.ToByte(args[method.Value]);
        }

        File.WriteAllText(file, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        return null;
    }

    private static JsonNode? Member(JsonObject parent, string name) =>
        parent.FirstOrDefault(p => p.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;
}

public class PropertyDataCollection
{
    private readonly Dictionary<string, object?> _values;

    internal PropertyDataCollection(Dictionary<string, object?> values)
    {
        _values = values;
    }

    public PropertyData this[string propertyName] =>
        _values.TryGetValue(propertyName, out var value)
            ? new PropertyData(value)
            : throw new ManagementException($"Not found: {propertyName}");
}

public class PropertyData
{
    internal PropertyData(object? value)
    {
        Value = value!;
    }

    /// <summary>Null when the instance holds no value, as in WMI (the real API is not annotated).</summary>
    public object Value { get; }
}
