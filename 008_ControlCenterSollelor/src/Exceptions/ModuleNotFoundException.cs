/*
 * Three parameterless exceptions built on CustomException. Each one sets a fixed error code from
 * ErrorCodeException and a fixed message in its constructor, so callers throw them with no
 * arguments and handlers read the code and message set here.
 */
using ControlCenterSollelor.Constants;
using InfrastructureShared.Exceptions;

namespace ControlCenterSollelor.Exceptions;

internal class ModuleSignatureException : CustomException
{
    public ModuleSignatureException()
    {
        ErrorCode = ErrorCodeException.ModuleSignatureException;
        ErrorMessage = "signature not found.";
    }
}

internal class PrismModuleNameException : CustomException
{
    public PrismModuleNameException()
    {
        ErrorCode = ErrorCodeException.PrismModuleNameException;
        ErrorMessage = "prism module name not the same.";
    }
}

internal class PrismModuleClassException : CustomException
{
    public PrismModuleClassException()
    {
        ErrorCode = ErrorCodeException.PrismModuleClassException;
        ErrorMessage = "prism module class not the same a settings.";
    }
}
