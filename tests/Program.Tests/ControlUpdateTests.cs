using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace Program.Tests;

/// <summary>
/// The built ControlUpdate run as a process in a fresh working folder, beside an installed
/// ControlCenterSollelor.exe of file version 2.5.0, against moto's S3 on the port of the embedded
/// settings (the SDK keeps their ServiceURL over AWS_ENDPOINT_URL(_S3)).
/// </summary>
public class ControlUpdateTests
{
    private const string Bucket = "control-center-updates";
    private const string Installer = "installer of 2.6.0";
    private const string SharedTemp = @"C:\Windows\Temp\ControlCenterSollelor.exe";
    private static readonly string Download = Path.Combine("appdata", "ControlCenterSollelor", "Update", "ControlCenterSollelor.exe");

    /// <summary>Moto with the bucket holding the version file and the installer object.</summary>
    private static Moto StartBucket(string latestVersion)
    {
        var moto = new Moto(4566);
        using var s3 = new AmazonS3Client(new BasicAWSCredentials("test", "test"), new AmazonS3Config { ServiceURL = moto.Endpoint, ForcePathStyle = true });
        s3.PutBucketAsync(Bucket).Wait();
        s3.PutObjectAsync(new PutObjectRequest { BucketName = Bucket, Key = "control-new-version.json", ContentBody = $"{{\"isSilent\": \"false\", \"latestVersion\": \"{latestVersion}\"}}" }).Wait();
        s3.PutObjectAsync(new PutObjectRequest { BucketName = Bucket, Key = "ControlCenterSollelor.exe", ContentBody = Installer }).Wait();
        return moto;
    }

    /// <summary>
    /// Installs ControlCenterSollelor.exe 2.5.0 beside ControlUpdate.dll (on Linux FileVersionInfo
    /// reads a .NET assembly's AssemblyFileVersion), runs the updater and, when its toast shows,
    /// clicks the button named <paramref name="answer"/>. Gives its output, log and working folder.
    /// </summary>
    private static (string Output, string Log, string Folder) RunUpdater(string? answer)
    {
        var installed = new PersistedAssemblyBuilder(new AssemblyName("ControlCenterSollelor"), typeof(object).Assembly);
        installed.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor([typeof(string)])!, ["2.5.0"]));
        installed.DefineDynamicModule("ControlCenterSollelor");
        installed.Save(Path.Combine(AppContext.BaseDirectory, "ControlCenterSollelor.exe"));

        var folder = TestEnv.UseFreshUserData();
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ControlUpdate.dll"));
        using var process = Process.Start(start)!;
        var output = new StringBuilder();
        while (process.StandardOutput.ReadLine() is { } line)
        {
            output.AppendLine(line);
            var button = Regex.Match(line, $@"\[(\d+)\] {answer} ->");
            if (answer != null && button.Success)
                process.StandardInput.WriteLine(button.Groups[1].Value);
        }

        Assert.True(process.WaitForExit(30_000));
        Assert.Equal(0, process.ExitCode);
        var log = string.Concat(Directory.GetFiles(folder, "*_update_logger_*.log").Select(File.ReadAllText));
        return (output.ToString(), log, folder);
    }

    [Fact]
    public void Updater_BucketVersionNotNewer_ExitsWithoutToast()
    {
        using var moto = StartBucket("2.5.0");

        var (output, log, folder) = RunUpdater(null);

        Assert.DoesNotContain("[toast]", output);
        Assert.EndsWith("exit " + Environment.NewLine, log);
        Assert.False(File.Exists(Path.Combine(folder, Download)));
    }

    [Fact]
    public void Updater_NewerVersion_NaoExitsWithoutDownload_SimDownloadsAndStartsTheInstaller()
    {
        using var moto = StartBucket("2.6.0");

        var (output, log, folder) = RunUpdater("Não");
        Assert.Contains("[toast] Atualização Control Center Sollelor", output);
        Assert.False(File.Exists(Path.Combine(folder, Download)));
        Assert.DoesNotContain("Kill", log);

        (output, log, folder) = RunUpdater("Sim");
        Assert.Contains("[toast] Atualização Control Center Sollelor", output);
        // Downloaded into the user's own folder, not the shared temp folder where others could replace it.
        Assert.Equal(Installer, File.ReadAllText(Path.Combine(folder, Download)));
        Assert.False(File.Exists(Path.Combine(folder, SharedTemp)));
        Assert.Contains("Kill ControlCenterSollelor.exe....", log);
        // The downloaded Windows installer cannot start here; the failure is logged.
        Assert.Contains("AutoUpdateService.InstallNewVersion()", log);
        Assert.EndsWith("exit " + Environment.NewLine, log);
    }
}
