/*
 * Builds a fresh home per test with a ticket file and log folders, runs the uploader, then checks
 * the queue, the folders and the log. The first test reads the messages back and matches each zip
 * to its folder; the others cover eleven folders and an unreachable endpoint, where the folders
 * must remain.
 */
using System.Diagnostics;
using System.IO.Compression;
using Amazon.SQS.Model;

namespace Program.Tests;

/// <summary>
/// The built DiagnosticUploader run as a process, with its own home and working folder, against
/// moto's SQS server started here on a free port (given through AWS_ENDPOINT_URL) and the WMI
/// stand-in.
/// </summary>
public class DiagnosticUploaderTests
{
    /// <summary>
    /// Names shaped time_date_counter; their first two characters name the file written in each, so
    /// the first folder holds 14.log.
    /// </summary>
    private static readonly string[] LogFolders = { "14-05-03-012_02-12-2026_0", "09-00-01-007_03-12-2026_0" };

    /// <summary>A fresh home with the ticket and an empty DiagnosticLogs folder.</summary>
    private static string NewHome(out string logs)
    {
        var home = TestEnv.UseFreshUserData();
        logs = Path.Combine(home, "appdata", "ControlCenterSollelor", "DiagnosticLogs");
        Directory.CreateDirectory(logs);
        // The Ticket folder sits beside DiagnosticLogs; its file is expected inside every zip.
        Directory.CreateDirectory(Path.Combine(logs, "..", "Ticket"));
        File.WriteAllText(Path.Combine(logs, "..", "Ticket", "agent_client_data.json"), "{\"ticket\":1}");
        return home;
    }

    /// <summary>The two log folders and one folder whose name lacks '_', each with a file.</summary>
    private static void AddLogFolders(string logs)
    {
        foreach (var folder in LogFolders.Append("exported"))
        {
            Directory.CreateDirectory(Path.Combine(logs, folder));
            // For "exported", which has no '_', this writes ex.log, which must still be there
            // after upload.
            File.WriteAllText(Path.Combine(logs, folder, folder[..2] + ".log"), folder);
        }
    }

    /// <summary>Runs the uploader in <paramref name="home"/>; gives its exit code and its log.</summary>
    private static (int ExitCode, string Log) RunUploader(string home, string endpoint, params (string, string)[] environment)
    {
        var wmi = Path.Combine(home, "machine.json");
        // The serial is padded with spaces; the per-folder config is expected to hold it as SN-42.
        File.WriteAllText(wmi, """
            {"root\\CIMV2": {"Win32_BIOS": [{"SerialNumber": " SN-42 "}],
                             "Win32_ComputerSystem": [{"Model": "Model X"}]}}
            """);
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = home };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DiagnosticUploader.dll"));
        start.Environment["HOME"] = home;
        start.Environment["AWS_ENDPOINT_URL"] = endpoint;
        start.Environment["WMI_STAND_IN_FILE"] = wmi;
        foreach (var (name, value) in environment)
            start.Environment[name] = value;
        using var process = Process.Start(start)!;
        Assert.True(process.WaitForExit(120_000));
        var log = string.Concat(Directory.GetFiles(home, "*_uploader_logger_*.log").Select(File.ReadAllText));
        return (process.ExitCode, log);
    }

    [Fact]
    public async Task Uploader_SendsNothingWithoutFolders_ThenOneZipPerLogFolderAndDeletesThem()
    {
        using var moto = new Moto();
        var queueUrl = moto.CreateSettingsQueue();
        var home = NewHome(out var logs);

        var (exitCode, log) = RunUploader(home, moto.Endpoint);
        Assert.Equal(0, exitCode);
        Assert.Contains("There are no log directories to send", log);

        AddLogFolders(logs);
        Assert.Equal(0, RunUploader(home, moto.Endpoint).ExitCode);

        var zips = new List<string>();
        // Up to ten receives, each waiting up to two seconds, stopping once one zip per log folder
        // has arrived; "All" is needed for the ZipFile attribute to come back.
        for (var i = 0; zips.Count < LogFolders.Length && i < 10; i++)
        {
            var received = await moto.Sqs.ReceiveMessageAsync(new ReceiveMessageRequest
            {
                QueueUrl = queueUrl, MaxNumberOfMessages = 10, WaitTimeSeconds = 2, MessageAttributeNames = new List<string> { "All" }
            });
            foreach (var message in received.Messages ?? new List<Message>())
            {
                using var zip = new ZipArchive(message.MessageAttributes["ZipFile"].BinaryValue);
                // Each zip becomes its sorted "name=content" entries, so entry order does not
                // matter: "14.log=14-05-03-012_02-12-2026_0 agent_client_data.json={"ticket":1}".
                zips.Add(string.Join(" ", zip.Entries.Select(e => e.Name + "=" + new StreamReader(e.Open()).ReadToEnd()).Order()));
            }
        }

        Assert.Equal(
            LogFolders.Select(folder => $"{folder[..2]}.log={folder} agent_client_data.json={{\"ticket\":1}}").Order(),
            zips.Order());
        Assert.All(LogFolders, folder => Assert.False(Directory.Exists(Path.Combine(logs, folder))));
        Assert.Empty(Directory.GetFiles(logs, "*.zip"));
        Assert.True(File.Exists(Path.Combine(logs, "exported", "ex.log")));
        // On Linux the per-folder file lands beside the folder (the code joins with a backslash).
        var config = File.ReadAllText(Path.Combine(logs, LogFolders[0] + "\\diagnostic_config.log"));
        Assert.Contains("\"Model\":\"Model X\",\"SerialNumber\":\"SN-42\"", config);
    }

    [Fact]
    public void Uploader_ElevenFolders_GoInBatchesOfTenAndAreAllDeleted()
    {
        using var moto = new Moto();
        moto.CreateSettingsQueue();
        var home = NewHome(out var logs);
        // Counters 000 to 010, so eleven folders, one more than a batch.
        for (var i = 0; i < 11; i++)
            Directory.CreateDirectory(Path.Combine(logs, $"10-00-00-{i:000}_01-12-2026_0"));

        var (exitCode, log) = RunUploader(home, moto.Endpoint);

        Assert.Equal(0, exitCode);
        // Counts occurrences: eleven matches split the log into twelve pieces.
        Assert.Equal(11, log.Split("successfully queued").Length - 1);
        Assert.Empty(Directory.GetDirectories(logs));
    }

    [Fact]
    public void Uploader_QueueUnreachable_KeepsFoldersForTheNextRunAndExitsZero()
    {
        var home = NewHome(out var logs);
        AddLogFolders(logs);

        // One try of the SDK's own, instead of its backoff of half a minute.
        var (exitCode, log) = RunUploader(home, $"http://127.0.0.1:{Moto.FreePort()}",
            ("AWS_RETRY_MODE", "standard"), ("AWS_MAX_ATTEMPTS", "1"));

        Assert.Equal(0, exitCode);
        Assert.DoesNotContain("successfully queued", log);
        // The files still being there shows nothing was deleted after the failed send.
        Assert.All(LogFolders, folder => Assert.True(File.Exists(Path.Combine(logs, folder, folder[..2] + ".log"))));
    }
}
