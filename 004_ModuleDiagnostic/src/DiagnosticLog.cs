/*
 * Keeps a per-run text log and an in-memory list of module result entries. The constructor and
 * Reset build timestamped file names inside the shared LogContext temporary folder, so
 * LogContext.InitLogContext has to run first. WriteLog then appends lines to that file, while
 * WriteJsonEntry and SetResult build up the list that GetJsonModuleLogs hands out.
 */
using System.IO;
using System.Linq.Expressions;

public class DiagnosticLog
{
    private readonly JsonLogger jsonLogger;
    private readonly string fileNamePrefix;
    private readonly string fileNameExtension;

    private readonly LogContext context = LogContext.Instance;

    private string logPath;
    private string jsonPath = "";
    private const string DefaultLogFileName = "unknown";
    private const string DefaultLogExtension = "log";

    private List<JsonLogger.ModuleEntry> JsonModuleLogs;

    public DiagnosticLog(string fileName = DefaultLogFileName)
    {
        JsonModuleLogs = new List<JsonLogger.ModuleEntry>();
        jsonLogger = new JsonLogger();

        fileNameExtension = DefaultLogExtension;
        fileNamePrefix = fileName;
        createLogFileName();
    }

    public List<JsonLogger.ModuleEntry> GetJsonModuleLogs()
    {
        return this.JsonModuleLogs;
    }

    private void createLogFileName()
    {
        // Millisecond resolution keeps two logs with the same prefix, created within the same
        // second, from sharing a name. For example, prefix "unknown" gives
        // unknown-<timestamp>.log.
        string timestamp = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
        var fileName = $"{fileNamePrefix}-{timestamp}.{fileNameExtension}";
        string fileNameJson = this.fileNamePrefix +"-" + timestamp + ".json";

        logPath = Path.Combine(context.logFolderTmp, fileName);
        jsonPath = Path.Combine(context.logFolderTmp, fileNameJson);
    }

    public void Reset()
    {
        JsonModuleLogs = new List<JsonLogger.ModuleEntry> { };
        createLogFileName();
    }

    public void WriteLog(string logString)
    {
        try
        {
            if (Console.Out != StreamWriter.Null)
            {
                Console.WriteLine(logString);
            }

            if (logPath == null)
                return;
            // The file is opened in append mode and closed on every call, so nothing stays locked
            // between writes.
            using (var sw = new StreamWriter(logPath, true))
            {
                sw.AutoFlush = true;
                sw.WriteLine(logString);
            }
        }
        catch (Exception ex)
        {
            throw new IOException("Error writing log to file: " + ex.Message, ex);
        }
    }

    public void WriteJsonEntry(JsonLogger.ModuleEntry moduleEntry)
    {
        JsonModuleLogs.Add(moduleEntry);
    }

    public void SetResult(string result)
    {
        if(this.JsonModuleLogs == null || this.JsonModuleLogs.Count == 0)
            return;
        // ModuleEntry is a struct, so the list indexer returns a copy. The modified copy must be
        // stored back, or the new Result would be lost.
        var lastEntry = this.JsonModuleLogs[this.JsonModuleLogs.Count - 1];
        lastEntry.Result = result;
        JsonModuleLogs[this.JsonModuleLogs.Count - 1] = lastEntry;
    }
}
