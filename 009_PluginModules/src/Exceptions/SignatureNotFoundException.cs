using InfrastructureShared.Exceptions;

namespace PluginModules.Exceptions;

public class SignatureNotFoundException : CustomException
{
    /// <summary>
    /// Code 4003 matches ErrorCodeException.SignatureNotFoundCode.
    /// </summary>
    public SignatureNotFoundException() : base()
    {
        ErrorCode = 4003;
        ErrorMessage = "signature is null or empty.";
    }
}
