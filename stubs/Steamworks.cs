// Stand-in for the Steam client's API (Steamworks), written from what the mod calls. It answers
// from the achievements that the host gives the stand-in client.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        /// <summary>The achievements the Steam client reports, by API name.</summary>
        public static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();

        /// <summary>False for a name the client does not know.</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            return Achievements.TryGetValue(pchName, out pbAchieved);
        }
    }
}
