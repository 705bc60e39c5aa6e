/*
 * Holds a root object whose Modules list collects ModuleEntry values, and serializes it as
 * indented camel-case JSON. AddModules appends only entries that are not already present, and
 * ToJson or GetJsonRoot expose the result.
 */
using System.Text.Json;

public class JsonLogger
{
    private RootJSonObject RootJson;

    private readonly LogContext context = LogContext.Instance;

    public JsonLogger()
    {
        this.RootJson.Modules = new List<ModuleEntry>();
    }

    public void AddModules(List<ModuleEntry> entries)
    {
        List<ModuleEntry> missingModules = new List<ModuleEntry>();
        foreach (var module in entries)
        {
            // Contains uses the struct's default value equality, so an entry is skipped only when
            // all four properties, Result included, match an existing one. Duplicates inside the
            // incoming list itself are all added.
            if(this.RootJson.Modules.Contains(module))
            {
                continue;
            }
            else 
                missingModules.Add(module);
        }
        this.RootJson.Modules.AddRange(missingModules);
    }

    public string ToJson()
    {
        return this.RootJson.ToJson();
    }

    public RootJSonObject GetJsonRoot()
    {
        return RootJson;
    }

    public struct ModuleEntry{
        public ModuleEntry(string parentModuleName, string moduleName, string deviceId){
            this.ParentModuleName = parentModuleName;
            this.ModuleName = moduleName;
            this.DeviceId = deviceId;
            // New entries start as "Unknown" until a result is set.
            this.Result = "Unknown";
        }
        public string ParentModuleName {get; set;}
        public string ModuleName {get; set;}
        public string DeviceId{get; set;}
        public string Result {get; set;}
    }

    public struct RootJSonObject{
        public List<ModuleEntry> Modules {get; set;}

        public string ToJson()
        {
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
            return JsonSerializer.Serialize(this, options);
        }
    }
}
