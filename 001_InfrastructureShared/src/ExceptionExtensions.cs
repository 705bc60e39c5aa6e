/*
 * Builds a log string from an exception plus a stack trace captured separately. The exception's
 * own frames come first, followed by those captured frames that carry file and line data, minus
 * the first such frame.
 */
using System.Text.RegularExpressions;

namespace InfrastructureShared;

public static partial class ExceptionExtensions
{
    public static string ToLogString(this Exception exception, string environmentStackTrace)
    {
        var userStackTraceLines = GetUserStackTraceLines(environmentStackTrace);

        // if we are here no user code is on the stack
        if (userStackTraceLines.Count == 0)
            return exception.Message + Environment.NewLine + environmentStackTrace;

        // remove line which contains '___' method from user code
        userStackTraceLines.RemoveAt(0);

        // A null exception stack trace returns an empty string, so the message is dropped too.
        if (exception.StackTrace is null)
            return string.Empty;

        var framesBeforeUsersCode = GetStackTraceLines(exception.StackTrace);

        // Example: three captured frames with file and line data lose the first one above, and the
        // other two are appended after the exception's frames.
        if (userStackTraceLines.Count != 0) // user stack trace will be placed last
        {
            framesBeforeUsersCode.AddRange(userStackTraceLines);
        }

        var stackTrace = string.Join(Environment.NewLine, framesBeforeUsersCode);
        return exception.Message + Environment.NewLine + stackTrace;
    }

    private static List<string> GetStackTraceLines(string stackTrace)
    {
        return stackTrace.Split([Environment.NewLine], StringSplitOptions.None).ToList();
    }

    private static List<string> GetUserStackTraceLines(string fullStackTrace)
    {
        var regex = SourceLocatedFrameRegex();
        return GetStackTraceLines(fullStackTrace).Where(
            stackTraceLine => regex.IsMatch(stackTraceLine)
        ).ToList();
    }

    [GeneratedRegex(@"([^\)]*\)) in (.*):line (\d)*$")]
    private static partial Regex SourceLocatedFrameRegex();
}
