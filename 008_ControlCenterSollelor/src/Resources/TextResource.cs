/*
 * Read-only text accessors that forward to shared constants each time they are read.
 */
using InfrastructureShared.Constants;

namespace ControlCenterSollelor.Resources;

internal static class TextResource
{
    public static string SystemTrayButtonClose => Strings.SystemTrayButtonClose;
    public static string AppName => Project.ApplicationName;
    public static string DialogTitle => Strings.DialogTitle;
}
