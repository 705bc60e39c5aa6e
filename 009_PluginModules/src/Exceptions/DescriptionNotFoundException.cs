/*
 * Signals a null or blank notification description, setting error code 4005 and a fixed message.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class DescriptionNotFoundException : CustomException
{
    public DescriptionNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.DescriptionNotFoundCode;
        ErrorMessage = "description is null or empty.";
    }
}
