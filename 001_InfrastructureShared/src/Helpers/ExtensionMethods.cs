namespace InfrastructureShared.Helpers;

public static class ExtensionMethods
{
    /// <summary>
    /// Null stays null; whitespace-only input becomes an empty string.
    /// </summary>
    public static string? TrimIfNotNull(this string? value)
    {
        return value?.Trim();
    }

    /// <summary>
    /// Extension form of string.IsNullOrEmpty, so it can follow TrimIfNotNull.
    /// </summary>
    public static bool IsNullOrEmpty(this string? value)
    {
        return string.IsNullOrEmpty(value);
    }

    public static bool NotNullOrEmpty(this string? value)
    {
        return !string.IsNullOrEmpty(value);
    }
}
