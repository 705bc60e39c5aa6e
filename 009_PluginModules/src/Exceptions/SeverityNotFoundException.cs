/*
 * Signals a null or blank severity, setting error code 4001 and a fixed message.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class SeverityNotFoundException : CustomException
{
    public SeverityNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.SeverityNotFoundCode;
        ErrorMessage = "severity is null or empty.";
    }
}
