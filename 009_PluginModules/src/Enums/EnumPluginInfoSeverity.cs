/*
 * Three log severities; each Description attribute repeats its member name.
 */
using System.ComponentModel;

namespace PluginModules.Enums;

public enum EnumPluginInfoSeverity
{
    [Description("INFO")]
    INFO,

    [Description("REGULAR")]
    REGULAR,

    [Description("CRITICAL")]
    CRITICAL
}
