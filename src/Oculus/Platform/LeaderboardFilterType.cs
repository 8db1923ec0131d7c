/*
 * Leaderboard filters valued 0 to 2, each tagged with an upper-case string.
 */
using System.ComponentModel;

namespace Oculus.Platform
{
    public enum LeaderboardFilterType
    {
        [Description("NONE")]
        None = 0,

        [Description("FRIENDS")]
        Friends = 1,

        [Description("UNKNOWN")]
        Unknown = 2,
    }
}
