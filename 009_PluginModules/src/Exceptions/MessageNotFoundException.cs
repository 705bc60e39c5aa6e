/*
 * Signals a null or blank log message, setting error code 4002 and a fixed message.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class MessageNotFoundException : CustomException
{
    public MessageNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.MessageNotFoundCode;
        ErrorMessage = "message is null or empty.";
    }
}
