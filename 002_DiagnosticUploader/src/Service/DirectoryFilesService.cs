/*
 * Prepares the diagnostic folders under the local diagnostics directory for upload and cleans them
 * up afterwards. The add and zip steps act only on subfolders whose names contain both an
 * underscore and a hyphen, so the folders that get the JSON and the agent data file are the ones
 * later zipped. Main calls the check, the additions, the zipping and the deletion in that order.
 * Zips are written as loose files beside the folders, so later folder listings do not see them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using DiagnosticUploader.Exceptions;
using DiagnosticUploader.Models;
using GeneralLibrary;

namespace DiagnosticUploader.Service
{
    internal static class DirectoryFilesService
    {
        /// <summary>
        /// Static initializers run in textual order, so this path must stay above
        /// ModuleAgentClientDataPath, which is built from it.
        /// </summary>
        private static readonly string TicketDirectory = Project.GetPathDirectoryAppDataLocal(DirectoryModuleAgentClientData);
        private static readonly string ModuleAgentClientDataPath = Path.Combine(TicketDirectory, ModuleAgentJsonName);
        private const string NameDiagnosticJson = "diagnostic_config.log";
        private const string DirectoryModuleAgentClientData = "Ticket";
        private const string ModuleAgentJsonName = "agent_client_data.json";
        
        /// <summary>
        /// Counts subfolders, not files. A missing directory is treated as an error: it is logged
        /// and rethrown as a CustomException, which ends the run in Main.
        /// </summary>
        public static bool HasFilesInDirectory()
        {
            try
            {
                var directoryPaxLogs = AppSettings.GetDirectoryPaxLogs();
                if (!Directory.Exists(directoryPaxLogs.FullName))
                {
                    throw new DirectoryNotFoundException("PaxLogs directory does not exist");
                }

                return directoryPaxLogs.GetDirectories().Length > 0;
            }
            catch (Exception e)
            {
                UploaderLogger.GetInstance().WriteLog(e.ToLogString(Environment.StackTrace), false);
                throw new CustomException(e.Message);
            }
        }

        public static async Task AddDiagnosticInformationInFolder(DiagnosticConfigModel configModel)
        {
            var directoryPaxLogs = AppSettings.GetDirectoryPaxLogs();
            var directories = directoryPaxLogs.GetDirectories();
            
            foreach (var directory in directories)
            {
                try
                {
                    if (!directory.Name.Contains('_') || !directory.Name.Contains('-'))
                    {
                        continue;
                    }

                    // A name that passes the check but does not parse throws here and is logged
                    // below. That folder still passes the name check in ZipFiles, so it is zipped
                    // without the config file.
                    configModel.DateDiagnosed = DateTimeService.ParseDateFolderDiagnostic(directory.Name);
                    // The one model instance is reused: its dates are set for this folder and
                    // serialized before the next iteration overwrites them.
                    configModel.DateQueued = DateTimeService.GetDatetimeUtcString();

                    await using var createStream = File.Create($"{directory}\\{NameDiagnosticJson}");
                    await JsonSerializer.SerializeAsync(createStream, configModel);
                }
                catch (Exception)
                {
                    var log = $"AddDiagnosticInformationInFolder => Folder name outside the expected standard. " +
                              $"This folder: {directory.FullName} will be ignored.";

                    UploaderLogger.GetInstance().WriteLog(log, false);
                }
            }
        }

        public static void AddUserInformationInFolder()
        {
            var directoryPaxLogs = AppSettings.GetDirectoryPaxLogs();
            var directories = directoryPaxLogs.GetDirectories();
            
            foreach (var directory in directories)
            {
                try
                {
                    if (!directory.Name.Contains('_') || !directory.Name.Contains('-'))
                    {
                        continue;
                    }

                    // Overwrites any earlier copy. If the source file is missing the copy fails
                    // and only a log line is written.
                    File.Copy(ModuleAgentClientDataPath, Path.Combine(directory.FullName, ModuleAgentJsonName), true);
                }
                catch (Exception e)
                {
                    var log = $"AddUserInformationInFolder => {ModuleAgentJsonName} not copied: {e.Message} " +
                              $"This folder: {directory.FullName} is sent without it.";

                    UploaderLogger.GetInstance().WriteLog(log, false);
                }
            }
        }
        
        public static List<DirectoryModel> ZipFiles()
        {
            var data = new List<DirectoryModel>();
            var directoryPaxLogs = AppSettings.GetDirectoryPaxLogs();
            foreach (var directory in directoryPaxLogs.GetDirectories())
            {
                if (directory.Name.Contains('_') && directory.Name.Contains('-'))
                {
                    // Only the folder's top-level files are read; nested subfolders are not
                    // archived.
                    var files = directory.GetFiles();
                    // Each folder gets its own GUID-named zip in the diagnostics directory,
                    // recorded with its folder in the returned list.
                    var zipPath = AppSettings.GetPathToPaxLogsZip();
                    ZipMultipleFiles(files, zipPath);

                    data.Add(new DirectoryModel(directory.FullName, zipPath));
                }
            }

            return data;
        }

        /// <summary>
        /// Called only after every zip was queued. Each listed folder is removed with its contents,
        /// then every .zip in the diagnostics directory is deleted, including ones left by earlier
        /// failed runs.
        /// </summary>
        public static void DeleteDiagnosticFiles(List<DirectoryModel> data)
        {
            foreach (var directory in data)
            {
                Directory.Delete(directory.PathDiagnostic, true);
            }

            var directoryPaxLogs = AppSettings.GetDirectoryPaxLogs();
            foreach (var zipFile in directoryPaxLogs.GetFiles("*.zip"))
            {
                File.Delete(zipFile.FullName);
            }
        }
        
        private static void ZipMultipleFiles(IEnumerable<FileInfo> files, string zipPath)
        {
            using var zipFileMemoryStream = new MemoryStream();
            // The archive is built in memory, and leaveOpen keeps the stream alive after the
            // archive is disposed. Disposing the archive at the block's end writes the zip's
            // closing directory, and only then is the complete stream copied to disk.
            using (var archive = new ZipArchive(zipFileMemoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    // Rechecks existence because files can vanish between listing and reading.
                    // ReadWrite sharing lets files still open elsewhere for writing be read.
                    if (file.Exists)
                    {
                        using var originalFileStream = archive.CreateEntry(file.Name, CompressionLevel.Fastest).Open();
                        using var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        fileStream.CopyTo(originalFileStream);
                    }
                }
            }

            // Rewinds so the copy starts at the first byte; Create makes or truncates the target
            // file.
            zipFileMemoryStream.Seek(0, SeekOrigin.Begin);
            var zipFile = new FileInfo(zipPath);
            using var fileMemoryStream = zipFile.Create();
            zipFileMemoryStream.CopyTo(fileMemoryStream);
        }
    }
}
