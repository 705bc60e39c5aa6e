/*
 * Turns an exception into a message string, prefixing the line, column, method and file of one
 * stack frame only while a debugger is attached. Both public methods feed ParseException and
 * differ only in the text they pass: Message for any exception, ErrorMessage for a
 * CustomException. If the chosen frame cannot be read, the result falls back to that bare text.
 */
using System;
using System.Diagnostics;
using InfrastructureShared.Exceptions;

namespace PluginModules.Exceptions;

public static class ExceptionInfo
{
    private static string ParseException(Exception exception, string errorMessage)
    {
        if (!Debugger.IsAttached)
        {
            return errorMessage;
        }

        var trace = new StackTrace(exception, true);
        StackFrame? last = null;
        var lastFrame = trace.FrameCount - 1;
        // A single-frame trace gives lastFrame 0 and returns the bare text here.
        if (lastFrame == 0)
        {
            return errorMessage;
        }

        //Try that one first, because it's the proper one
        try
        {
            // The highest index is the frame farthest from the throw point.
            last = trace.GetFrame(lastFrame);
        }
        catch (Exception)
        {
            // ignored
        }

        // Fallback to the previous one, which is sometimes useful
        if (last == null)
        {
            try
            {
                last = trace.GetFrame(lastFrame - 1);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        if (last == null)
        {
            return errorMessage;
        }

        try
        {
            var line = last.GetFileLineNumber();
            var column = last.GetFileColumnNumber();
            var currentMethod = last.GetMethod();
            var file = last.GetFileName();
            return
                $"{Environment.NewLine} At line {line} column {column} in {currentMethod}: {Environment.NewLine} {file} || Error Message: {errorMessage}";
        }
        catch (Exception)
        {
            return errorMessage;
        }
    }

    public static string GetExceptionInfo(Exception exception)
    {
        return ParseException(exception, exception.Message);
    }

    public static string GetCustomExceptionInfo(CustomException exception)
    {
        return ParseException(exception, exception.ErrorMessage);
    }
}
