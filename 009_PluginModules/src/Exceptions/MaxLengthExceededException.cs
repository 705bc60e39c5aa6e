/*
 * Signals a value over its limit with code 4007; for field title and limit 30, the message names
 * both.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class MaxLengthExceededException : CustomException
{
    public MaxLengthExceededException(string field, int maxLength) : base()
    {
        ErrorCode = ErrorCodeException.MaxLengthExceededCode;
        ErrorMessage = $"Maximum length exceeded for parameter '{field}'. Maximum is {maxLength}";
    }
}
