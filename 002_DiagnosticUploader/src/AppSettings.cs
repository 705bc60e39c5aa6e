/*
 * Loads the AWS access key, secret key, queue URL and region, plus a write-log flag, from a JSON
 * file embedded in the entry assembly. It keeps them in static properties that the SQS client, the
 * sender and the logger read later, so GetConfig has to run before any of them. It also builds the
 * local diagnostics folder path and the unique zip paths placed inside that folder.
 */
using System.Reflection;
using Amazon;
using Microsoft.Extensions.Configuration;
using DiagnosticUploader.Exceptions;
using GeneralLibrary;

namespace DiagnosticUploader;

internal static class AppSettings
{
    public static string AccessKey { get; private set; } = string.Empty; 
    public static string SecretKey { get; private set; } = string.Empty;
    public static string QueueUrl { get; private set; } = string.Empty;
    public static RegionEndpoint RegionEndpoint { get; private set; } = null!;
    public static bool IsWriteLog { get; private set; }

    /// <summary>
    /// Any failure, including a missing entry assembly, is logged and rethrown as a CustomException
    /// carrying the original message. When the resource is absent the builder has no source, so
    /// every key reads as missing.
    /// </summary>
    public static void GetConfig()
    {
        try
        {
            var configurationBuilder = new ConfigurationBuilder();

            var executingAssembly = Assembly.GetEntryAssembly();

            if (executingAssembly == null)
                throw new CustomException("Entry assembly not found");
            
            var resourceName = executingAssembly.GetName().Name + ".DormevanLogUploaderSettings.json";
            using (var stream = executingAssembly.GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                    configurationBuilder.AddJsonStream(stream);

                var config = configurationBuilder.Build();
                AccessKey = config["AWS:AccessKey"];
                SecretKey = config["AWS:SecretKey"];
                RegionEndpoint = RegionEndpoint.GetBySystemName(config["AWS:RegionEndpoint"]);
                QueueUrl = config["AWS:QueueUrl"];
                // Convert.ToBoolean gives false for a missing value, so logging stays off unless
                // the setting says true.
                IsWriteLog = Convert.ToBoolean(config["WriteLog"]);
            }
        }
        catch (Exception ex)
        {
            UploaderLogger.GetInstance().WriteLog(ex.ToLogString(Environment.StackTrace), false);
            throw new CustomException($"Error loading configuration: {ex.Message}.");
        }
    }

    public static DirectoryInfo GetDirectoryPaxLogs()
    {
        return new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ControlCenterSollelor", "DiagnosticLogs"));
    }

    public static string GetPathToPaxLogsZip()
    {
        // Each call makes a new GUID, so every folder's zip gets a distinct name. That name later
        // becomes the queue message Id and body.
        return Path.Combine(GetDirectoryPaxLogs().FullName, $"{Guid.NewGuid()}.zip");
    }
}
