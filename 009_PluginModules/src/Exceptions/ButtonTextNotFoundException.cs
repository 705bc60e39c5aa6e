/*
 * Signals a null or blank notification button text, setting error code 4006 and a fixed message.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class ButtonTextNotFoundException : CustomException
{
    public ButtonTextNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.ButtonTextNotFoundCode;
        ErrorMessage = "button text is null or empty.";
    }
}
