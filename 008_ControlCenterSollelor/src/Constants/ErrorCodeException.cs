/*
 * Numeric error codes for module signature, Prism module name and class failures.
 */
namespace ControlCenterSollelor.Constants;

internal static class ErrorCodeException
{
    public const int ModuleSignatureException = 3000;
    public const int PrismModuleNameException = 3001;
    public const int PrismModuleClassException = 3002;
}
