using InfrastructureShared.Exceptions;

namespace PluginModules.Exceptions;

public class TitleNotFoundException : CustomException
{
    /// <summary>
    /// Code 4004 matches ErrorCodeException.TitleNotFoundCode.
    /// </summary>
    public TitleNotFoundException() : base()
    {
        ErrorCode = 4004;
        ErrorMessage = "title is null or empty.";
    }
}
