/*
 * Thrown by PluginWindowsRegistry when the module name is null or blank; this check runs before
 * the key check.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class RegistryModuleNameNotFoundException : CustomException
{
    public RegistryModuleNameNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.KeyNotFoundCode;
        ErrorMessage = "register module name is null or empty.";
    }
}
