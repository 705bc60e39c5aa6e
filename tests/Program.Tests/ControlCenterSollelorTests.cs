/*
 * Tests the app's code from outside and works with real side effects: built module DLLs loaded
 * from the app project's output, a captured Console.Out, a started Quartz scheduler, and a script
 * placed beside the test binaries. Where work ends on another thread or process, a test polls
 * every 50 ms up to a fixed limit instead of waiting on a signal.
 */
using System.Reflection;
using System.Runtime.Loader;
using ControlCenterSollelor.Constants;
using ControlCenterSollelor.Exceptions;
using ControlCenterSollelor.Jobs;
using ControlCenterSollelor.Models;
using ControlCenterSollelor.Services;
using InfrastructureShared.Models;
using PluginModules;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;

namespace Program.Tests;

/// <summary>The main app's non-WPF code: module checks, toast arguments, scheduled jobs.</summary>
public class ControlCenterSollelorTests
{
    /// <summary>
    /// The two failures are told apart by exception type and by error code: 3000 for an unknown
    /// signature, 3001 for a known signature paired with another class name.
    /// </summary>
    [Fact]
    public void ValidateSignature_AcceptsTheKnownModule_RejectsUnknownSignatureAndOtherClass()
    {
        Assert.Equal("PrismModuleDiagnostic",
            ModuleSignatures.ValidateSignature(ModuleSignatures.UuidModuleDiagnostic, "PrismModuleDiagnostic"));

        var unknown = Assert.Throws<ModuleSignatureException>(() =>
            ModuleSignatures.ValidateSignature("00000000-0000-0000-0000-000000000000", "PrismModuleDiagnostic"));
        Assert.Equal(3000, unknown.ErrorCode);

        var otherClass = Assert.Throws<PrismModuleNameException>(() =>
            ModuleSignatures.ValidateSignature(ModuleSignatures.UuidModuleDiagnostic, "PrismModuleSettings"));
        Assert.Equal(3001, otherClass.ErrorCode);
    }

    /// <summary>
    /// Each module is published into the app's Modules folder and passes the check that
    /// App.ConfigureModuleCatalog makes of every DLL there.
    /// </summary>
    [Theory]
    [InlineData("ModuleDiagnostic", "DiagnosticMainView")]
    [InlineData("ModuleSettings", "SettingsView")]
    [InlineData("ModuleEnergyManagement", "EnergyManagementMainView")]
    public void BuiltModule_InTheAppsModulesFolder_PassesTheAppsModuleCheck(string module, string page)
    {
        // Walks up from the test binaries until a folder holds Program.sln, which is taken as the
        // repository root.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Program.sln")))
            root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(root))!;
        // The test's output path below its project, such as bin/Debug/<framework>, is reused below
        // the app's project, so the app must be built in the same configuration as the tests.
        var output = Path.GetRelativePath(Path.Combine(root, "tests", "Program.Tests"), AppContext.BaseDirectory);
        var file = Path.Combine(root, "008_ControlCenterSollelor", output, "Modules", module + ".dll");

        // Loaded on its own, as in the app's process, where no other copy of the module is loaded.
        var assembly = new AssemblyLoadContext(module).LoadFromAssemblyPath(file);
        var attribute = Assert.IsAssignableFrom<CustomAttributeAssembly>(
            Attribute.GetCustomAttribute(assembly, typeof(CustomAttributeAssembly)));
        // A bad pairing throws here and fails the test; otherwise the returned class name, joined
        // to the attribute's namespace, must name a type that exists in the DLL.
        var className = ModuleSignatures.ValidateSignature(attribute.Signature, attribute.ModuleClassName);
        Assert.NotNull(assembly.GetType($"{attribute.NamespaceProject}.{className}"));
        Assert.Equal(page, attribute.DefaultPageView);
    }

    [Fact]
    public void GetToastArguments_ReadsThePrimaryButtonOfThePluginsToast()
    {
        var manager = new PluginManager();
        manager.SetupComposition();
        var output = new StringWriter();
        var original = Console.Out;
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            manager.PluginWindowsNotification!.SendWindowsNotification("Diagnóstico", "Concluído",
                ModuleSignatures.UuidModuleDiagnostic, "Abrir", "Fechar", "run-all");
            var deadline = DateTime.Now.AddSeconds(5);
            // Waits at most five seconds for the secondary button's text; the primary line is then
            // taken from whatever was captured.
            while (!output.ToString().Contains("Fechar") && DateTime.Now < deadline)
                Thread.Sleep(50);
        }
        finally
        {
            // Restored in finally so a failed send does not leave later tests writing into this
            // buffer.
            Console.SetOut(original);
        }

        // The stand-in prints each button as "[n] <text> -> <arguments>".
        var primary = output.ToString().Split(Environment.NewLine).Single(line => line.Contains("[1] Abrir -> "));
        // The text after the arrow is the button's argument string, which GetToastArguments turns
        // into the signature, action and param checked below.
        var arguments = WindowsNotificationService.GetToastArguments(primary.Split(" -> ")[1]);

        Assert.Equal(ModuleSignatures.UuidModuleDiagnostic, arguments["signature"]);
        Assert.Equal("primaryButtonSelected", arguments["action"]);
        Assert.Equal("run-all", arguments["param"]);
    }

    [Fact]
    public async Task RegistryJobsStart_SchedulesEveryJobOfTheEmbeddedSettings()
    {
        var before = DateTimeOffset.Now;
        await RegistryJobs.Start();
        var after = DateTimeOffset.Now;
        // Quartz's default factory hands back a running scheduler of the same name, which is how
        // the jobs Start registered are found here.
        var scheduler = await new StdSchedulerFactory().GetScheduler();
        try
        {
            var settings = AppSettings.DataSettings!;
            var expected = new (string Job, Type Type, SettingsModel Settings, bool Cron, string? Arguments)[]
            {
                ("JobAutoUpdateStartAt", typeof(JobAutoUpdate), settings.ControlUpdate!, false, null),
                ("JobLogUploaderStartAt", typeof(JobLogUploader), settings.DiagnosticUploader!, false, null),
                ("JobAutoUpdateCronSchedule", typeof(JobAutoUpdate), settings.ControlUpdate!, true, null),
                ("JobLogUploaderCronSchedule", typeof(JobLogUploader), settings.DiagnosticUploader!, true, null),
                ("JobMetricsCronSchedule", typeof(JobDataAnalysis), settings.ControlDataAnalysisMetrics!, true, "--metrics"),
                ("JobHistoryCronSchedule", typeof(JobDataAnalysis), settings.ControlDataAnalysisHistory!, true, "--history"),
                ("jobMetricsUploadAppsCron", typeof(JobDataAnalysis), settings.ControlDataAnalysisMetricsUploader!, true, "--sendMetrics"),
                ("jobHistoryUploadAppsCron", typeof(JobDataAnalysis), settings.ControlDataAnalysisHistoryUploader!, true, "--sendHistory"),
            };

            var jobs = await scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup());
            // Sorted names on both sides make this an exact match: a missing, extra or duplicated
            // job fails it, and names are compared case-sensitively.
            Assert.Equal(expected.Select(e => e.Job).Order(), jobs.Select(k => k.Name).Order());
            foreach (var (name, type, model, cron, arguments) in expected)
            {
                var key = jobs.Single(k => k.Name == name);
                var detail = (await scheduler.GetJobDetail(key))!;
                Assert.Equal(type, detail.JobType);
                Assert.Equal(arguments, detail.JobDataMap.ContainsKey("arguments") ? detail.JobDataMap.GetString("arguments") : null);
                var trigger = Assert.Single(await scheduler.GetTriggersOfJob(key));
                if (cron)
                {
                    Assert.Equal(model.CronSchedule, Assert.IsAssignableFrom<ICronTrigger>(trigger).CronExpressionString);
                }
                else
                {
                    // A start-at trigger must start StartAtSeconds after Start, with a second of
                    // slack on each side: for 60 seconds, before 10:00:00.2 and after 10:00:00.5,
                    // the range is 10:00:59.2 to 10:01:01.5.
                    Assert.InRange(trigger.StartTimeUtc, before.AddSeconds(model.StartAtSeconds - 1),
                        after.AddSeconds(model.StartAtSeconds + 1));
                }
            }
        }
        finally
        {
            // Shut down in finally so the scheduler's threads do not outlive a failing test.
            await scheduler.Shutdown();
        }
    }

    [Fact]
    public async Task JobExecute_StartsTheProgramBesideTheApp_AndLogsWhenItIsMissing()
    {
        var dir = TestEnv.NewTempDir();
        var marker = Path.Combine(dir, "ran");
        var program = Path.Combine(AppContext.BaseDirectory, "DiagnosticUploader.exe");
        // A shell script under the program's Windows name, made user-executable; it writes the
        // marker, which shows the job really started it.
        File.WriteAllText(program, $"#!/bin/sh\necho started > '{marker}'\n");
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        try
        {
            await new JobLogUploader().Execute(null!);
            for (var i = 0; !File.Exists(marker) && i < 100; i++) Thread.Sleep(50);
            Assert.True(File.Exists(marker));
        }
        finally
        {
            // Deleted before the second run, so that run finds the program missing.
            File.Delete(program);
        }

        // The logger's C:\Windows\Temp\... path is a file name in the working directory here.
        string Log() => string.Concat(Directory.GetFiles(Directory.GetCurrentDirectory(), "*_control_center_*.log").Select(File.ReadAllText));
        // Only log text written after this point is searched, so entries from earlier runs cannot
        // satisfy the check.
        var logBefore = Log().Length;
        await new JobLogUploader().Execute(null!);
        for (var i = 0; !Log()[logBefore..].Contains("JobLogUploader.Execute") && i < 100; i++) Thread.Sleep(50);
        Assert.Contains("JobLogUploader.Execute", Log()[logBefore..]);
    }
}
