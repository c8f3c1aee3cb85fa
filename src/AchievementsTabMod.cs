/*
 * Registers the mod with MelonLoader; each frame, pressing Escape closes the achievements panel if
 * it is open.
 */
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(AchievementsTab.AchievementsTabMod), "Achievements Tab", "1.0.0", "Achievements Tab")]

namespace AchievementsTab
{
    public class AchievementsTabMod : MelonMod
    {
        public override void OnUpdate()
        {
            if (AchievementsPanel.IsOpen && Input.GetKeyDown(KeyCode.Escape))
                AchievementsPanel.Close();
        }
    }
}
