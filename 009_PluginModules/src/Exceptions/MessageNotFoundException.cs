using InfrastructureShared.Exceptions;

namespace PluginModules.Exceptions;

public class MessageNotFoundException : CustomException
{
    /// <summary>
    /// Code 4002 matches ErrorCodeException.MessageNotFoundCode.
    /// </summary>
    public MessageNotFoundException() : base()
    {
        ErrorCode = 4002;
        ErrorMessage = "message is null or empty.";
    }
}
