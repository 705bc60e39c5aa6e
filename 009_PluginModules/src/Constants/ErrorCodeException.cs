namespace PluginModules.Constants;

/// <summary>
/// The error codes of the plugin exceptions. 4008 covers both registry errors.
/// </summary>
public static class ErrorCodeException
{
    public const int AppNameNotFoundCode = 4000;
    public const int SeverityNotFoundCode = 4001;
    public const int MessageNotFoundCode = 4002;
    public const int SignatureNotFoundCode = 4003;
    public const int TitleNotFoundCode = 4004;
    public const int DescriptionNotFoundCode = 4005;
    public const int ButtonTextNotFoundCode = 4006;
    public const int MaxLengthExceededCode = 4007;
    public const int KeyNotFoundCode = 4008;
}
