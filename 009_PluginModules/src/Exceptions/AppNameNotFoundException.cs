/*
 * Signals a null or blank app name, setting error code 4000 and a fixed message.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class AppNameNotFoundException : CustomException
{
    public AppNameNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.AppNameNotFoundCode;
        ErrorMessage = "app name is null or empty.";
    }
}
