/*
 * Trims a string and passes null through unchanged.
 */
namespace GeneralLibrary;

public static class ExtensionMethods
{
    public static string? TrimIfNotNull(this string? value)
    {
        return value?.Trim();
    }
}
