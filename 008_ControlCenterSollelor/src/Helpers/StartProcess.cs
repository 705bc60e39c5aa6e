/*
 * Helpers that hand work to a cmd.exe child process: one deletes a given file, and the other
 * relaunches the application after a short pause and then ends the current process.
 */
using System.Diagnostics;

namespace ControlCenterSollelor.Helpers
{
    internal static class StartProcess
    {
        public static void DeleteDormevanModuleFile(string pathDll)
        {
            // Double quotes are stripped so the path stays inside the one pair of quotes added
            // here; a null path gives an empty quoted argument.
            var arguments = $"/c del \"{pathDll?.Replace("\"", string.Empty)}\"";
            Process.Start("cmd.exe", arguments);
        }

        public static void RestartDormevanApp()
        {
            // Comando para aguardar 1 segundo antes de reiniciar a aplicação
            Process.Start(new ProcessStartInfo()
            {
                Arguments = "/c choice /c y /n /d y /t 1 & start \"\" \"" + InfrastructureShared.Constants.Project.ApplicationBaseDirectoryExe + "\"",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            });
            // Kill ends this process at once, skipping normal shutdown, so the delayed start above
            // runs after this instance is gone.
            Process.GetCurrentProcess().Kill();
        }
    }
}
