using InfrastructureShared.Exceptions;

namespace PluginModules.Exceptions;

public class SeverityNotFoundException : CustomException
{
    /// <summary>
    /// Code 4001 matches ErrorCodeException.SeverityNotFoundCode.
    /// </summary>
    public SeverityNotFoundException() : base()
    {
        ErrorCode = 4001;
        ErrorMessage = "severity is null or empty.";
    }
}
