/*
 * A process-wide singleton that owns the diagnostic folder layout: a log folder with a tmp
 * subfolder for the current run, plus a save folder. InitLogContext must be called before any path
 * property is read, since those properties stay null until then. It also recovers leftovers from
 * an unfinished earlier run. processTmpFolder closes a run: it can write a JSON snapshot into tmp,
 * then renames tmp to a timestamped subfolder of the log folder and recreates an empty tmp.
 * Failures in deleteLogFolder, isLogFolderDirty, exportZippedLogs and the tmp move are written to
 * an exceptions log in the log folder instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public sealed class LogContext
{
    /// <summary>
    /// Hours come first and the date last, so names built with this format sort by time of day
    /// rather than by date.
    /// </summary>
    public static string TIME_STAMP_FORMAT = "HH-mm-ss-fff_dd-MM-yyyy";
    /// <summary>
    /// Created once for the whole process, and logTimestamp is fixed when this instance is
    /// constructed.
    /// </summary>
    private static LogContext instance = new LogContext();

    public string logFolder { get; private set; }
    public string saveFolder {  get; private set; }
    public string logFolderTmp { get; private set; }
    public string logTimestamp { get; private set; }

    //Add "_0" tag in order to be at first position when ordering by folder name alpha-numerically
    private const string LogFolderAutomationTag = "_0";

    // Explicit static constructor to tell C# compiler
    // not to mark type as beforefieldinit.
    static LogContext()
    {
    }

    private LogContext()
    {
        logTimestamp = DateTime.Now.ToString(TIME_STAMP_FORMAT);
    }

    public static LogContext Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Folder names appended to the base path; a change only takes effect on a later InitLogContext
    /// call.
    /// </summary>
    public string LogFolderPrefix = "DiagnosticLogs";
    public string SaveFolderPrefix = "ModulesConfig";

    public void InitLogContext(string logFolderPath) {
        logFolder = System.IO.Path.Combine(logFolderPath, LogFolderPrefix);
        saveFolder = System.IO.Path.Combine(logFolderPath, SaveFolderPrefix);
        logFolderTmp = System.IO.Path.Combine(this.logFolder, "tmp");

        // CreateDirectory does nothing for folders that already exist, so calling InitLogContext
        // again keeps their content.
        Directory.CreateDirectory(logFolder);
        Directory.CreateDirectory(saveFolder);
        Directory.CreateDirectory(logFolderTmp);

        //If there is something inside, that means that probably a crash ocurred last exec
        if (Directory.GetFiles(logFolderTmp).Length > 0)
        {
            // Recovery passes no JSON object, so the leftover files are only moved into a
            // timestamped subfolder.
            this.processTmpFolder(recovered: true);
        }
    }

    public void processTmpFolder(bool recovered = false, JsonLogger.RootJSonObject? rootJSonObject = null)
    {
        if (recovered)
        {
            Debug.WriteLine("File recovered from a possible crash in previous execution");
        }
        if(rootJSonObject.HasValue)
        {
            // The snapshot is written inside tmp so that the rename below carries it along, e.g.
            // tmp/<time>_0.json.
            var jsonFilePath = Path.Combine(logFolderTmp, (DateTime.Now.ToString(TIME_STAMP_FORMAT)) + LogFolderAutomationTag) + ".json";
            using (var jsonWriter = new StreamWriter(jsonFilePath, true))
            {
                jsonWriter.AutoFlush = true;
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                };
                // UnsafeRelaxedJsonEscaping leaves non-ASCII text, such as accented module names,
                // unescaped in the written JSON.
                byte[] jsonBytes = JsonSerializer.SerializeToUtf8Bytes(rootJSonObject, options);
                string actualJson = Encoding.UTF8.GetString(jsonBytes);
                jsonWriter.WriteLine(actualJson);
            }
        }
        // Renames tmp to <logFolder>/<time>_0. After a successful move tmp no longer exists, so
        // the Exists check below is true only when the move did not happen; tmp is then recreated
        // empty either way.
        MoveToLogExecDir();
        if (Directory.Exists(logFolderTmp))
        {
            // Delete tmp folder
            Directory.Delete(logFolderTmp, recursive: true);
        }
        // Create again for further iterations
        Directory.CreateDirectory(logFolderTmp);
    }

    public void deleteLogFolder()
    {
        try
        {
            if (Directory.Exists(logFolder))
            {
                var logFolderInfo = new DirectoryInfo(logFolder);
                // Top-level files are deleted, and every subfolder except tmp is removed with its
                // content, so the current run keeps its files.
                foreach(FileInfo file in logFolderInfo.EnumerateFiles())
                {
                    file.Delete();
                }

                foreach (var subfolder in logFolderInfo.EnumerateDirectories())
                {
                    if(subfolder.FullName.Equals(this.logFolderTmp))
                        continue;
                    subfolder.Delete(recursive: true);
                }
            }
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    public bool isLogFolderDirty()
    {
        try
        {
            if (Directory.Exists(logFolder))
            {
                // Counts files at any depth, tmp included, so a log already written by the current
                // run makes the folder dirty.
                var files = new List<string>((Directory.EnumerateFiles(logFolder, "*", SearchOption.AllDirectories)));
                if (files.Count > 0)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            LogException(ex);
            return false;
        }
    }


    public void exportZippedLogs(string zipFilePath)
    {
        try
        {
            // zipFilePath is a target directory, not a file name. If it or the log folder is
            // missing, nothing happens. The archive is named <time>_0.zip.
            if (Directory.Exists(logFolder) && Directory.Exists(zipFilePath))
            {
                var folderName = DateTime.Now.ToString(TIME_STAMP_FORMAT) + LogFolderAutomationTag;
                ZipFile.CreateFromDirectory(logFolder, Path.Combine(zipFilePath, folderName + ".zip"));
            }
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    private void mergeLogFiles(string logFileName)
    {
        // Appends the content of every .log file in tmp to logFileName in GetFiles order. It then
        // moves each .json file into the log folder, replacing any file of the same name.
        var tmpFiles = System.IO.Directory.GetFiles(logFolderTmp);

        try
        {
            using (var fileWriter = new System.IO.StreamWriter(logFileName, true))
            {
                fileWriter.AutoFlush = true;
                foreach (var tmpFile in tmpFiles)
                {
                    if (Path.GetExtension(tmpFile) == ".log")
                    {
                        using (var fileReader = new System.IO.StreamReader(tmpFile))
                        {
                            var tmpFileContent = fileReader.ReadToEnd();
                            fileWriter.Write(tmpFileContent);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new IOException("Error writing file '" + logFileName + "': " + ex.Message, ex);
        }

        try
        {
            foreach (var tmpFile in tmpFiles)
            {
                if (Path.GetExtension(tmpFile) == ".json")
                {
                    var fileLogPath = Path.Combine(logFolder, Path.GetFileName(tmpFile));
                    File.Delete(fileLogPath);
                    File.Move(tmpFile, fileLogPath);
                }
            }
        }
        catch (Exception ex)
        {
            throw new IOException("Error moving .json file: " + ex.Message, ex);
        }
    }

    public void ExportJsonLogs(JsonLogger.RootJSonObject rootJSonObject)
    {
    }

    private void MoveToLogExecDir()
    {
        // Example: a run closed at 14:05:09.123 goes to a folder named 14-05-09-123_dd-MM-yyyy_0,
        // with the day filled in.
        string cloneTempDirDestPath = Path.Combine(logFolder, (DateTime.Now.ToString(TIME_STAMP_FORMAT)) + LogFolderAutomationTag);
        try
        {
            Directory.Move(logFolderTmp, cloneTempDirDestPath);
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    private void LogException(Exception ex)
    {
        string timestamp = DateTime.Now.ToString(TIME_STAMP_FORMAT);
        // Each failure writes to a file named by the current millisecond timestamp. The file is
        // opened in append mode, so two failures within the same millisecond share it.
        string exceptionsFilePath = Path.Combine(logFolder, "exceptions-" + timestamp + ".log");
        using (var sw = new StreamWriter(exceptionsFilePath, true))
        {
            sw.WriteLine("Date: " + timestamp);
            sw.WriteLine("Exception message: " + ex.Message);
            sw.WriteLine("StackTrace: "+ex.StackTrace);
            sw.WriteLine("--------------------------------------------------");
        }
    }

    public string InitializeSaveFolder()
    {
        // Reads through the singleton, so it returns the same path whichever instance is used. It
        // recreates the folder if it was removed after InitLogContext.
        string path = Instance.saveFolder;
        if(!Directory.Exists(path))
            Directory.CreateDirectory(path);
        return path;
    }
}
