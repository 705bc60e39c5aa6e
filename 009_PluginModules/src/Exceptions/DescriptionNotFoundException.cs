using InfrastructureShared.Exceptions;

namespace PluginModules.Exceptions;

public class DescriptionNotFoundException : CustomException
{
    /// <summary>
    /// Code 4005 matches ErrorCodeException.DescriptionNotFoundCode.
    /// </summary>
    public DescriptionNotFoundException() : base()
    {
        ErrorCode = 4005;
        ErrorMessage = "description is null or empty.";
    }
}
