using System;
using System.ComponentModel;

namespace UIResourcesShared.Model
{
    /// <summary>
    /// Enum Identify Severity of DormevanInfoBar
    /// </summary>
    public enum EnumDormevanInfoBar
    {
        /// <summary>
        /// The informational
        /// </summary>
        [Description("INFORMATIONAL")] Informational,

        /// <summary>
        /// The attention
        /// </summary>
        [Description("ATTENTION")] Attention,

        /// <summary>
        /// The success
        /// </summary>
        [Description("SUCCESS")] Success,

        /// <summary>
        /// The error
        /// </summary>
        [Description("ERROR")] Error,
    }
}
