/*
 * Thrown by PluginWindowsRegistry when the key argument is null or blank after trimming, with code
 * 4008.
 */
using InfrastructureShared.Exceptions;
using PluginModules.Constants;

namespace PluginModules.Exceptions;

public class RegistryKeyNotFoundException : CustomException
{
    public RegistryKeyNotFoundException() : base()
    {
        ErrorCode = ErrorCodeException.KeyNotFoundCode;
        ErrorMessage = "register key is null or empty.";
    }
}
