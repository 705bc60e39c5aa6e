/*
 * Builds a log text from an exception: its message, then its own stack trace lines, then the
 * file-and-line frames taken from a stack trace the caller passes in, so the log shows both where
 * the exception arose and the calls that led there.
 */
using System.Text.RegularExpressions;

namespace GeneralLibrary;

public static partial class ExceptionExtensions
{
    public static string ToLogString(this Exception exception, string environmentStackTrace)
    {
        var stackTraceUserLines = GetUserStackTraceLines(environmentStackTrace);

        // When no frame in the passed trace has a file and line, that trace is returned whole
        // after the message.
        if (stackTraceUserLines.Count == 0)
        {
            return exception.Message + Environment.NewLine + environmentStackTrace;
        }

        // Drops the first matched frame before the rest are appended after the exception's own
        // frames.
        stackTraceUserLines.RemoveAt(0);

        if (exception.StackTrace == null) return string.Empty;

        var stackTraceExceptionLines = GetStackTraceLines(exception.StackTrace);

        stackTraceExceptionLines.AddRange(stackTraceUserLines);

        var stackTrace = string.Join(Environment.NewLine, stackTraceExceptionLines);

        return exception.Message + Environment.NewLine + stackTrace;
    }

    private static List<string> GetStackTraceLines(string stackTrace)
    {
        return stackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList();
    }

    private static List<string> GetUserStackTraceLines(string fullStackTrace)
    {
        var regex = SourceLocatedFrameRegex();
        return GetStackTraceLines(fullStackTrace).Where(stackTraceLine => regex.IsMatch(stackTraceLine)).ToList();
    }

    /// <summary>
    /// Matches a frame line ending in "in &lt;path&gt;:line &lt;digits&gt;", so only frames with a
    /// source location are kept.
    /// </summary>
    [GeneratedRegex("([^\\)]*\\)) in (.*):line (\\d)*$")]
    private static partial Regex SourceLocatedFrameRegex();
}
