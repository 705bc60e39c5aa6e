/*
 * Wraps the S3 steps of an update. Connect builds one client from ConfigurationVariables,
 * optionally through a proxy, and that same client is passed to ReadTextFileFromBucket and
 * DownloadFiles. CompareVersions decides whether the manifest's version is newer than the
 * installed one. CloseDormevanApp and InstallNewVersion then stop the running application and
 * launch the downloaded executable.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using ControlUpdate.Models;
using GeneralLibrary;
using System.Diagnostics;
using System.Text.Json;



namespace ControlUpdate.Service
{
    internal abstract class AutoUpdateService
    {
        private const string TextNameInBucket = "control-new-version.json";
        /// <summary>
        /// Downloads go to the local app-data Update folder, and the trailing separator lets file
        /// names be appended directly.
        /// </summary>
        private static readonly string PathDownloadSave = Project.GetPathDirectoryAppDataLocal("Update") + Path.DirectorySeparatorChar;

        public static AmazonS3Client Connect()
        {
            var amazonS3Config = new AmazonS3Config
            {
                ServiceURL = ConfigurationVariables.Endpoint,
                ForcePathStyle = ConfigurationVariables.ForcePathEndpoint
            };
            if (ProxyService.ProxyIsSetUp())
            {
                amazonS3Config = SetProxyToConfig(amazonS3Config);
            }
            return new AmazonS3Client(ConfigurationVariables.AccessKey, ConfigurationVariables.SecretKey, amazonS3Config);
        }

        public static async Task<NewVersionFile> ReadTextFileFromBucket(AmazonS3Client client)
        {
            GetObjectRequest request = new GetObjectRequest
            {
                BucketName = ConfigurationVariables.BucketName,
                Key = TextNameInBucket
            };

            using var response = await client.GetObjectAsync(request);

            using StreamReader reader = new StreamReader(response.ResponseStream);
            var fileContent = await reader.ReadToEndAsync();
            // Windows line breaks are removed before parsing. Both manifest values must be JSON
            // strings or deserialization throws, and a JSON null document yields null, which
            // Program checks.
            fileContent = fileContent.Replace("\r\n", "");
            return JsonSerializer.Deserialize<NewVersionFile>(fileContent);
        }

        public static bool CompareVersions(string latestVersion, string installedVersion)
        {
            var bucketVersion = new Version(latestVersion);
            var currentVersion = new Version(installedVersion);

            // Returns true when no update is needed. Latest 1.2.0 against installed 1.3.0 compares
            // below zero, so the result is true, while 1.4 against 1.3.0 gives false. Malformed
            // version strings make the Version constructor throw.
            return bucketVersion.CompareTo(currentVersion) <= 0;
        }

        public static void DownloadFiles(AmazonS3Client client)
        {
            var transferUtility = new TransferUtility(client);
            // The bucket object key and the saved file name are both Project.ApplicationExe.
            transferUtility.Download($"{PathDownloadSave}{Project.ApplicationExe}", ConfigurationVariables.BucketName, Project.ApplicationExe);
        }

        public static void InstallNewVersion()
        {
            Process.Start($"{PathDownloadSave}{Project.ApplicationExe}");
            UpdateLogger.GetInstance().WriteLog("Installing new version....");
        }

        public static void CloseDormevanApp()
        {
            foreach (var process in Process.GetProcessesByName(Project.ApplicationProcessesName))
            {
                process.Kill();
            }

            UpdateLogger.GetInstance().WriteLog($"Kill {Project.ApplicationExe}....");
        }

        private static AmazonS3Config SetProxyToConfig(AmazonS3Config config)
        {
            UpdateLogger.GetInstance().WriteLog("Connecting by proxy...");
            var httpProxy = ProxyService.ProxyGetSettingsValues();
            config.ProxyHost = httpProxy;

            return config;
        }
    }
}
