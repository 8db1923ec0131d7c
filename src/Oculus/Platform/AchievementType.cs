/*
 * Achievement kinds for Oculus Platform, valued 0 to 3, each tagged with an upper-case string
 * through Description.
 */
using System.ComponentModel;

namespace Oculus.Platform
{
    public enum AchievementType
    {
        [Description("UNKNOWN")]
        Unknown = 0,

        [Description("SIMPLE")]
        Simple = 1,

        [Description("BITFIELD")]
        Bitfield = 2,

        [Description("COUNT")]
        Count = 3,
    }
}
