/*
 * Measures a volume's throughput by creating a hidden folder on it holding a 1 GB file, then
 * timing four stages of 4 KB block I/O: sequential write, sequential read with pattern
 * verification, random write and random read. Run drives the sequence, calling the static test
 * methods five times per stage and reducing each stage's times and rates with MeanWithoutOutliers
 * before logging them to Result. The sequential write stage must come first, because it is what
 * grows the emptied file to full size and lays down the pattern that the read stage checks. The
 * finally block removes the test folder whether the run completes, throws or returns early on
 * cancellation inside the try.
 */
using InfrastructureShared;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace ModuleDiagnostic
{
    public class Benchmark : GenericDiagnostic
    {
        /// <summary>
        /// Name of the folder created under the volume root; CreateDirectory recursively deletes
        /// any existing folder with this name first.
        /// </summary>
        private const string DefaultDirectory = "DrariRa";
        /// <summary>
        /// Every test moves data in blocks of this size, so one pass is FileSize / BlockSize =
        /// 262,144 blocks.
        /// </summary>
        private const int BlockSize = 4096; // 4 KB
        /// <summary>
        /// This is also the free-space minimum Run checks and GetMinimumFreeSpace reports:
        /// 1,073,741,824 bytes.
        /// </summary>
        private const long FileSize = 1 * 1024L * 1024L * 1024L; // 1 GB
        private const string TestFile = "file.bin";
        /// <summary>
        /// Runs per stage; with 5 values, MeanWithoutOutliers takes its quartiles at sorted indexes
        /// 5/4 = 1 and 15/4 = 3.
        /// </summary>
        private const int Iterations = 5;
        /// <summary>
        /// Tiled across each block by the sequential tests. At 18 bytes, 227 full copies fill 4,086
        /// bytes and a 10-byte partial copy ends the block, so the pattern restarts at every block
        /// boundary.
        /// </summary>
        private static readonly byte[] Pattern =
        {
            0x00, 0x11, 0x33, 0x77, 0xFF, 0xEE, 0xCC, 0x88, 0x81, 0x18, 0xC3, 0x3C, 0xE7, 0x7E, 0xAA, 0x55, 0x5A, 0xA5
        };

        /// <summary>
        /// Used only for log lines and, through the volume name, for the test folder path.
        /// </summary>
        private readonly StorageDeviceInfo storageInfo;
        private readonly VolumeInfo volumeInfo;

        /// <summary>
        /// Steps is 4 because Run advances CurrentStep once before each of its four timed stages.
        /// </summary>
        public Benchmark(StorageDeviceInfo info, VolumeInfo volume, GenericDiagnostic parentDiagnostic) : base(parentDiagnostic)
        {
            storageInfo = info;
            volumeInfo = volume;
            Description = "Performance Benchmarking: Performs a series of read/write operations to evaluate drive performance.";
            Progress.Steps = 4;

            // Embedding the volume name gives each benchmarked volume its own module name.
            Name = $"Benchmark-{volumeInfo.VolumeName}";
            DisplayName = "Teste de Desempenho - (" + (volumeInfo.VolumeName ?? "N/A") + ")";

            // The group name is the parent's name when a parent is given, otherwise this
            // diagnostic's own DisplayName.
            Result.SetDiagnosticInfo(parentDiagnostic != null ? parentDiagnostic.GetName() : DisplayName, DisplayName, info.DisplayName);
        }

        public override void Run()
        {
            // Declared outside the try so the finally block can tell whether a folder path was
            // ever chosen; it stays null unless the volume name is a rooted path.
            string? directoryPath = null;

            Result.Start(LogFile);

            Result.AddMessage("Starting Performance Benchmarking");
            Result.AddMessage($"Disk: {storageInfo.Disk}");
            Result.AddMessage($"DeviceID: {storageInfo.PhysicalName}");
            Result.AddMessage($"VolumeName: {volumeInfo.VolumeName}");
            Result.AddMessage($"InstanceName: {storageInfo.InstanceName}");
            Result.AddMessage($"TotalFreeSpace: {volumeInfo.TotalFreeSpace}");
            // Return if the cancel is requested
            if (IsCancelationRequested()) return;

            try
            {
                // Free space is compared against the full file size before anything is written.
                // This branch calls Finish itself with DIAG_ERROR and returns, and the finally
                // block then finds no folder to remove.
                if (volumeInfo.TotalFreeSpace < FileSize)
                {
                    Result.AddMessage($"Insufficient disk space. At least {FileSize} bytes required.");
                    Result.SetFailLogs("Espaço insuficiente no disco para realizar o teste.");
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    return;
                }

                // Only a rooted volume name, such as a drive root, yields a folder path; an empty
                // or relative name leaves directoryPath null and takes the error branch below.
                if (!string.IsNullOrEmpty(volumeInfo.VolumeName) && System.IO.Path.IsPathRooted(volumeInfo.VolumeName))
                {
                    directoryPath = System.IO.Path.Combine(volumeInfo.VolumeName, DefaultDirectory);
                }

                Result.AddMessage("Creating test file directory");
                if (directoryPath != null)
                {
                    CreateDirectory(directoryPath);
                }
                else
                {
                    Result.AddMessage("Could not create directory");
                    Result.SetFailLogs("Não foi possível criar o diretório.");
                    Result.Finish(DiagnosticResult.ResultCodes.DIAG_ERROR);
                    return;
                }

                string msg;
                string testFilePath = Path.Combine(directoryPath, TestFile);
                // After these two calls the file exists but is empty; the first sequential write
                // pass extends it back to FileSize.
                PreallocateFile(testFilePath, FileSize);
                CleanDiskCache(testFilePath);

                // Reused by all four stages. Each loop overwrites all five slots before the means
                // are taken, and MeanWithoutOutliers reorders them only after that stage's per-run
                // lines are logged.
                double[] timeResults = new double[Iterations];
                double[] rateResults = new double[Iterations];

                // CurrentStep advances before each of the four timed stages, so it reaches 4 when
                // random reads begin rather than when they end.
                Progress.CurrentStep++;

                // Sequential Write Test
                for (int i = 0; i < Iterations; i++)
                {
                    // Return if the cancel is requested
                    if (IsCancelationRequested())
                        return;

                    (timeResults[i], rateResults[i]) = SequentialWriteTest(testFilePath, BlockSize, FileSize, Pattern);

                    msg = $"Sequential recording completed in {timeResults[i]:F2} sec - {rateResults[i]:F2} MB/s";
                    Result.AddMessage("sequential_write", msg);
                }

                // Times and rates are filtered and averaged separately, so AverageSpeed need not
                // equal 1024 MB divided by AverageTime.
                var (AverageTime, AverageSpeed) = (MeanWithoutOutliers(timeResults), MeanWithoutOutliers(rateResults));

                msg = $"Average Time={AverageTime:F2} sec - Average Rate={AverageSpeed:F2} MB/s (excluding outliers)";
                Result.AddMessage("sequential_write", msg);

                Progress.CurrentStep++;

                // Set to OK once the write stage finishes. Only a verification failure in the read
                // stage or an exception changes it afterwards; the random stages never do.
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_OK);

                // Sequential Read Test
                for (int i = 0; i < Iterations; i++)
                {
                    // Return if the cancel is requested
                    if (IsCancelationRequested())
                        return;

                    (timeResults[i], rateResults[i], bool result) = SequentialReadTest(testFilePath, BlockSize, FileSize, Pattern);

                    msg = $"Sequential reading completed in {timeResults[i]:F2} sec - {rateResults[i]:F2} MB/s";
                    Result.AddMessage("sequential_read", msg);

                    // A mismatch in any iteration marks the run as an error, but the remaining
                    // iterations and stages still run.
                    if (!result)
                    {
                        Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);

                        msg = "Data verification failed. The read data does not match the expected pattern.";
                        Result.AddMessage("verification_error", msg);
                        Result.SetFailLogs("Erro identificado ao verificar os dados do disco.");
                    }
                }

                (AverageTime, AverageSpeed) = (MeanWithoutOutliers(timeResults), MeanWithoutOutliers(rateResults));

                msg = $"Average Time={AverageTime:F2} sec - Average Rate={AverageSpeed:F2} MB/s (excluding outliers)";
                Result.AddMessage("sequential_read", msg);

                Progress.CurrentStep++;

                // Random Write Test
                for (int i = 0; i < Iterations; i++)
                {
                    // Return if the cancel is requested
                    if (IsCancelationRequested())
                        return;

                    (timeResults[i], rateResults[i]) = RandomWriteTest(testFilePath, BlockSize, FileSize);
                    msg = $"Random recording completed in {timeResults[i]:F2} sec - {rateResults[i]:F2} MB/s";
                    Result.AddMessage("random_write", msg);
                }

                (AverageTime, AverageSpeed) = (MeanWithoutOutliers(timeResults), MeanWithoutOutliers(rateResults));

                msg = $"Average Time={AverageTime:F2} sec - Average Rate={AverageSpeed:F2} MB/s (excluding outliers)";
                Result.AddMessage("random_write", msg);

                Progress.CurrentStep++;

                // Random Read Test
                for (int i = 0; i < Iterations; i++)
                {
                    // Return if the cancel is requested
                    if (IsCancelationRequested())
                        return;

                    (timeResults[i], rateResults[i]) = RandomReadTest(testFilePath, BlockSize, FileSize);

                    msg = $"Random reading completed in {timeResults[i]:F2} sec - {rateResults[i]:F2} MB/s";
                    Result.AddMessage("random_read", msg);
                }

                (AverageTime, AverageSpeed) = (MeanWithoutOutliers(timeResults), MeanWithoutOutliers(rateResults));

                msg = $"Average Time={AverageTime:F2} sec - Average Rate={AverageSpeed:F2} MB/s (excluding outliers)";
                Result.AddMessage("random_read", msg);

                // Clean up the test file
                if (File.Exists(testFilePath))
                {
                    Result.AddMessage("Delete test file");
                    File.Delete(testFilePath);
                }

                // The finally block repeats this deletion, but its Directory.Exists check keeps it
                // from throwing once this line has succeeded.
                Result.AddMessage("Delete test file directory");
                // Clean up the benchmarking folder
                Directory.Delete(directoryPath, true);
            }
            catch (Exception e)
            {
                // Exceptions from the helpers arrive here wrapped with a stage-specific message.
                // The stages after the failing one are skipped, but Finish still runs below.
                Result.AddMessage("Error during 'benchmark' execution: " + e.Message);
                Result.SetFailLogs("Erro identificado ao testar o desempenho do armazenamento.");
                Result.SetResultCode(DiagnosticResult.ResultCodes.DIAG_ERROR);
            }
            finally
            {
                // A cancelled or failed run leaves no test file or folder behind either.
                try
                {
                    // An exception here is only logged and does not change the result code already
                    // set.
                    if (directoryPath != null && Directory.Exists(directoryPath))
                        Directory.Delete(directoryPath, true);
                }
                catch (Exception e)
                {
                    Result.AddMessage("Error deleting test file directory: " + e.Message);
                }
            }

            // Called without a code, so the code set earlier stands. The cancellation returns skip
            // this call, while the early-failure branches call Finish themselves.
            Result.Finish();
        }

        /// <summary>
        /// Starts from an empty folder by deleting any existing one recursively, then marks the new
        /// folder hidden. Failures are rethrown with the original as the inner exception, and Run's
        /// catch logs the message.
        /// </summary>
        private static void CreateDirectory(string directoryPath)
        {
            try
            {
                // Remove the folder if it already exists
                if (Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, true);
                }

                Directory.CreateDirectory(directoryPath);

                // Create the folder as hidden
                var directoryInfo = new DirectoryInfo(directoryPath);
                directoryInfo.Attributes |= FileAttributes.Hidden;
            }
            catch (Exception e)
            {
                throw new Exception($"Error creating directory: {e.Message}", e);
            }
        }

        /// <summary>
        /// Writes FileSize bytes from the start of the file as 262,144 identical pattern blocks and
        /// times only the write loop. The rate uses whole megabytes: 1,073,741,824 / 1,048,576 =
        /// 1024, so a pass taking 8 seconds gives 128 MB/s.
        /// </summary>
        private static (double time, double rate) SequentialWriteTest(string filePath, int blockSize, long fileSize, byte[] pattern)
        {
            double time, rate;
            try
            {
                byte[] buffer = new byte[blockSize];
                for (int i = 0; i < blockSize; i += pattern.Length)
                {
                    Array.Copy(pattern, 0, buffer, i, Math.Min(pattern.Length, blockSize - i));
                }

                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    for (long i = 0; i < fileSize; i += blockSize)
                    {
                        fs.Write(buffer, 0, blockSize);
                    }

                    stopwatch.Stop();
                    time = stopwatch.Elapsed.TotalSeconds;
                    rate = (fileSize / (1024L * 1024L)) / time;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error during sequential write test operation: {e.Message}", e);
            }

            return (time, rate);
        }

        /// <summary>
        /// Reads the file from its start in blocks and compares each block against the same tiled
        /// pattern the write test used; both the reads and the comparisons fall inside the timed
        /// loop. One differing block sets the result to false, yet every block is still read.
        /// </summary>
        private static (double time, double rate, bool result) SequentialReadTest(string filePath, int blockSize, long fileSize, byte[] pattern)
        {
            double time, rate;
            bool dataMatch = true;

            try
            {
                byte[] buffer = new byte[blockSize];
                for (int i = 0; i < blockSize; i += pattern.Length)
                {
                    Array.Copy(pattern, 0, buffer, i, Math.Min(pattern.Length, blockSize - i));
                }

                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    for (long i = 0; i < fileSize; i += blockSize)
                    {
                        byte[] readBuffer = new byte[blockSize];
                        fs.Read(readBuffer, 0, readBuffer.Length);
                        if (!readBuffer.SequenceEqual(buffer))
                        {
                            dataMatch = false;
                        }
                    }

                    stopwatch.Stop();
                    time = stopwatch.Elapsed.TotalSeconds;
                    rate = (fileSize / (1024L * 1024L)) / time;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error during sequential read test operation: {e.Message}", e);
            }

            return (time, rate, dataMatch);
        }

        /// <summary>
        /// Writes 262,144 zero-filled blocks, each at a block-aligned offset drawn independently,
        /// so some blocks are written more than once and others not at all. This replaces pattern
        /// data, which no later stage verifies.
        /// </summary>
        private static (double time, double rate) RandomWriteTest(string filePath, int blockSize, long fileSize)
        {
            double time, rate;
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    byte[] buffer = new byte[blockSize];
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    for (long i = 0; i < fileSize; i += blockSize)
                    {
                        // GetInt32's upper bound is exclusive, giving indexes 0 to 262,143. The
                        // product is computed as int before widening, and at the largest index it
                        // is 1,073,737,728, which is inside int range and inside the 1 GB file.
                        long pos = RandomNumberGenerator.GetInt32(0, (int)(fileSize / blockSize)) * blockSize;
                        fs.Seek(pos, SeekOrigin.Begin);
                        fs.Write(buffer, 0, blockSize);
                    }

                    stopwatch.Stop();
                    time = stopwatch.Elapsed.TotalSeconds;
                    rate = (fileSize / (1024L * 1024L)) / time;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error during random write test operation: {e.Message}", e);
            }

            return (time, rate);
        }

        /// <summary>
        /// Reads as many randomly placed blocks as RandomWriteTest writes, into one reused buffer,
        /// without checking their contents; time and rate are computed as in the other tests.
        /// </summary>
        private static (double time, double rate) RandomReadTest(string filePath, int blockSize, long fileSize)
        {
            double time, rate;
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    byte[] buffer = new byte[blockSize];
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    for (long i = 0; i < fileSize; i += blockSize)
                    {
                        long pos = RandomNumberGenerator.GetInt32(0, (int)(fileSize / blockSize)) * blockSize;
                        fs.Seek(pos, SeekOrigin.Begin);
                        fs.Read(buffer, 0, blockSize);
                    }

                    stopwatch.Stop();
                    time = stopwatch.Elapsed.TotalSeconds;
                    rate = (fileSize / (1024L * 1024L)) / time;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error during random read test operation: {e.Message}", e);
            }

            return (time, rate);
        }

        /// <summary>
        /// File.Create replaces any existing file, and SetLength sizes it to fileSize without
        /// writing any data.
        /// </summary>
        private static void PreallocateFile(string filePath, long fileSize)
        {
            try
            {
                using (FileStream fs = File.Create(filePath))
                {
                    fs.SetLength(fileSize);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error preallocating file: {e.Message}", e);
            }
        }

        /// <summary>
        /// Truncates by setting the length to zero rather than deleting, so the file stays at its
        /// path for the tests that follow. Failures are rethrown wrapped.
        /// </summary>
        private static void CleanDiskCache(string filePath)
        {
            try
            {
                // Open the file in read-write mode and truncate it to zero length
                using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    fs.SetLength(0);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Error cleaning disk cache: {e.Message}", e);
            }
        }

        /// <summary>
        /// Averages only values inside the Tukey fences Q1 − 1.5·IQR to Q3 + 1.5·IQR, with
        /// quartiles read at sorted indexes Length/4 and 3·Length/4. For five times sorted as 10,
        /// 11, 12, 13, 30: Q1 = 11, Q3 = 13, IQR = 2 and the fences are 8 and 16, so 30 is dropped
        /// and the mean is 11.5.
        /// </summary>
        private static double MeanWithoutOutliers(double[] data)
        {
            // Sorts the caller's array in place.
            Array.Sort(data);
            int lowerQuartileIndex = data.Length / 4;
            int upperQuartileIndex = 3 * data.Length / 4;
            double iqr = data[upperQuartileIndex] - data[lowerQuartileIndex];
            double lowerBound = data[lowerQuartileIndex] - 1.5 * iqr;
            double upperBound = data[upperQuartileIndex] + 1.5 * iqr;

            double sum = 0;
            int count = 0;
            foreach (double value in data)
            {
                if (value >= lowerBound && value <= upperBound)
                {
                    sum += value;
                    count++;
                }
            }

            // The Q1 value itself always lies within the fences, so for finite input count is at
            // least one.
            return sum / count;
        }

        /// <summary>
        /// Lets callers check free space before constructing the benchmark; this is the same 1 GB
        /// that Run requires.
        /// </summary>
        public static long GetMinimumFreeSpace() { return FileSize; }
    }
}
