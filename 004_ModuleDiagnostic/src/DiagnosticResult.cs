/// <summary>
/// Outcome of one diagnostic. Start hands it the run's DiagnosticLog and writes the module's JSON
/// entry there; each message is kept and written as a log line; Finish records the result code as
/// text in that entry. Without a log (before Start, or a null one) everything is only kept.
/// </summary>
public class DiagnosticResult
{
    public enum ResultCodes
    {
        DIAG_OK,
        DIAG_WARNING,
        DIAG_ERROR,
        DIAG_UNKNOWN,
        DIAG_NOTSUPPORTED
    }

    private string parentName = "";
    private string moduleName = "";
    private string deviceName = "";
    private DiagnosticLog? log;
    private ResultCodes resultCode = ResultCodes.DIAG_UNKNOWN;
    private bool started;
    private bool finished;
    private readonly List<string> logs = [];
    private readonly List<string> warningLogs = [];
    private readonly List<string> failLogs = [];

    /// <summary>
    /// The names of the JSON entry: the parent module, this module and the device tested.
    /// </summary>
    public void SetDiagnosticInfo(string parentName, string moduleName, string deviceName)
    {
        this.parentName = parentName;
        this.moduleName = moduleName;
        this.deviceName = deviceName;
    }

    /// <summary>
    /// Messages added before Start (e.g. by a constructor) are written to the log here.
    /// </summary>
    public void Start(DiagnosticLog log)
    {
        this.log = log;
        started = true;
        log?.WriteJsonEntry(new JsonLogger.ModuleEntry(parentName, moduleName, deviceName));
        foreach (string message in logs)
            log?.WriteLog(LogLine(message));
    }

    public void AddMessage(string message)
    {
        logs.Add(message);
        log?.WriteLog(LogLine(message));
    }

    public void AddMessage(string key, string message) => AddMessage($"[{key}] {message}");

    public void AddExitCode(int exitCode) => AddMessage($"Exit code: {exitCode}");

    public List<string> GetLogs() => logs;

    public void SetWarningLogs(string message) => warningLogs.Add(message);

    public List<string> GetWarningLogs() => warningLogs;

    public void SetFailLogs(string message) => failLogs.Add(message);

    public List<string> GetFailLogs() => failLogs;

    public void SetResultCode(ResultCodes code) => resultCode = code;

    public ResultCodes GetResultCode() => resultCode;

    public void Finish()
    {
        finished = true;
        if (log == null)
            return;

        log.WriteLog(LogLine($"Result: {resultCode}"));
        // SetResult sets the last entry. A module whose submodules wrote entries after its Start
        // (MemoryClusterDiagnostic) moves its own entry last first, after its submodules'.
        List<JsonLogger.ModuleEntry> entries = log.GetJsonModuleLogs();
        int own = entries.FindLastIndex(e => e.ParentModuleName == parentName && e.ModuleName == moduleName && e.DeviceId == deviceName);
        if (own >= 0 && own < entries.Count - 1)
        {
            JsonLogger.ModuleEntry entry = entries[own];
            entries.RemoveAt(own);
            entries.Add(entry);
        }
        log.SetResult(resultCode.ToString());
    }

    public void Finish(ResultCodes code)
    {
        SetResultCode(code);
        Finish();
    }

    public bool isModuleStarted() => started;

    public bool isModuleFinished() => finished;

    /// <summary>
    /// Back to the state before Start; the SetDiagnosticInfo names stay.
    /// </summary>
    public void Reset()
    {
        log = null;
        started = false;
        finished = false;
        resultCode = ResultCodes.DIAG_UNKNOWN;
        logs.Clear();
        warningLogs.Clear();
        failLogs.Clear();
    }

    private string LogLine(string message) =>
        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{parentName}] [{moduleName}] {message}";
}
