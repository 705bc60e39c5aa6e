using InfrastructureShared.Exceptions;

namespace PluginModules.Exceptions;

public class AppNameNotFoundException : CustomException
{
    /// <summary>
    /// Code 4000 matches ErrorCodeException.AppNameNotFoundCode.
    /// </summary>
    public AppNameNotFoundException() : base()
    {
        ErrorCode = 4000;
        ErrorMessage = "app name is null or empty.";
    }
}
