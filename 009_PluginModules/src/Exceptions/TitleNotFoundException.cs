/*
 * Signals a null or blank notification title, setting error code 4004 and a fixed message.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class TitleNotFoundException : CustomException
{
    public TitleNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.TitleNotFoundCode;
        ErrorMessage = "title is null or empty.";
    }
}
