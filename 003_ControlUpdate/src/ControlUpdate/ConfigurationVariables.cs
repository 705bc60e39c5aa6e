/*
 * Loads the updater's S3 connection settings and two flags once, from a JSON file embedded in the
 * entry assembly, and exposes them as static read-only properties. The static constructor runs on
 * first access to any property. If loading fails, it logs the error through UpdateLogger and
 * rethrows, so the failure surfaces at that first access.
 */
using Microsoft.Extensions.Configuration;
using System.Reflection;

namespace ControlUpdate
{
    internal abstract class ConfigurationVariables
    {
        public static string AccessKey { get; }
        public static string SecretKey { get; }
        public static string Endpoint { get; }
        public static string BucketName { get; }
        public static bool ForcePathEndpoint { get; }
        public static bool IsWriteLog { get; }

        static ConfigurationVariables()
        {
            try
            {
                var builder = new ConfigurationBuilder();

                Assembly executingAssembly =
                    Assembly.GetEntryAssembly() ?? throw new Exception("Entry assembly not found");

                // The lookup name is the entry assembly's name followed by the file name, and any
                // mismatch makes the stream below null.
                string resourceFileName = $"{executingAssembly.GetName().Name}.DormevanUpdateSettings.json";

                using (
                    Stream? stream = executingAssembly.GetManifestResourceStream(resourceFileName)
                )
                {
                    // With no resource the builder has no sources, so every key reads as null, and
                    // Convert.ToBoolean(null) gives false, leaving both flags off.
                    if (stream != null)
                        builder.AddJsonStream(stream);

                    var configuration = builder.Build();

                    AccessKey = configuration["ACCESS_KEY_S3"]!;
                    SecretKey = configuration["ACCESS_SECRET_KEY_S3"]!;
                    Endpoint = configuration["ENDPOINT_S3"]!;
                    BucketName = configuration["BUCKET_NAME_S3"]!;
                    // Text other than true or false makes Convert.ToBoolean throw FormatException,
                    // which the catch below logs and rethrows.
                    ForcePathEndpoint = Convert.ToBoolean(configuration["FORCE_PATH_ENDPOINT"]);
                    IsWriteLog = Convert.ToBoolean(configuration["WRITE_LOG"]);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "Error loading configuration: " + ex.Message + ".";
                UpdateLogger.GetInstance().WriteLog(errorMessage, true);
                UpdateLogger.GetInstance().WriteLog(ex.ToLogString(Environment.StackTrace));
                throw;
            }
        }
    }
}
