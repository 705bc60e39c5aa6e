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
}
