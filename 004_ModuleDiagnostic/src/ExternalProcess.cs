using System.ComponentModel;
using System.Diagnostics;

namespace ModuleDiagnostic
{
    /// <summary>
    /// Output, error output and exit code of a program run. Output is null when the program could
    /// not be started.
    /// </summary>
    public class ExternalProcessResults
    {
        public string? Output { get; set; }
        public string? Error { get; set; }
        public int ExitCode { get; set; }
    }

    /// <summary>
    /// Runs a program to its end, capturing both streams. A timeout of -1 waits without limit; the
    /// timeout or the token kills the process tree, and the killed process's exit code is returned.
    /// </summary>
    public static class ExternalProcess
    {
        public static ExternalProcessResults Execute(string file, string arguments, int timeout, CancellationToken cancellationToken)
        {
            return Execute(file, arguments, timeout, string.Empty, cancellationToken);
        }

        public static ExternalProcessResults Execute(string file, string arguments, int timeout, string workingDirectory, CancellationToken cancellationToken)
        {
            ExternalProcessResults results = new();
            using Process process = new()
            {
                StartInfo = new ProcessStartInfo(file, arguments)
                {
                    WorkingDirectory = workingDirectory,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            try
            {
                process.Start();
            }
            catch (Exception e) when (e is Win32Exception or InvalidOperationException)
            {
                results.Error = e.Message;
                results.ExitCode = -1;
                return results;
            }

            // Both streams are read while the process runs, so a full pipe cannot block it.
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            Task<string> error = process.StandardError.ReadToEndAsync();

            using CancellationTokenSource timeoutSource = timeout < 0 ? new() : new(timeout);
            using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancellationToken);
            try
            {
                process.WaitForExitAsync(linked.Token).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                try
                {
                    process.Kill(entireProcessTree: true);
                }
                catch (InvalidOperationException)
                {
                    // It ended on its own in the meantime.
                }
                process.WaitForExit();
            }

            results.Output = output.Result;
            results.Error = error.Result;
            results.ExitCode = process.ExitCode;
            return results;
        }
    }
}
