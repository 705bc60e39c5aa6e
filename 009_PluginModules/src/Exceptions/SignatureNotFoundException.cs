/*
 * Signals a null or blank signature; the logger and notification plugins both check it before
 * their other arguments, with code 4003.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class SignatureNotFoundException : CustomException
{
    public SignatureNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.SignatureNotFoundCode;
        ErrorMessage = "signature is null or empty.";
    }
}
