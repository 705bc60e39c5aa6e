/*
 * Holds the shared Prism region name so that callers refer to one constant.
 */
namespace InfrastructureShared.Constants;

public static class RegionNames
{
    public const string ContentRegion = "ContentRegion";
}
