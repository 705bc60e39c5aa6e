/*
 * Marks failures the uploader raises itself, carrying only a message.
 */
using System;
using GeneralLibrary;

namespace DiagnosticUploader.Exceptions;

internal class CustomException : Exception
{
    public CustomException(string message) : base(message)
    {
    }   
}
