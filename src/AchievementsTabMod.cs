using HarmonyLib;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

namespace AchievementsTab
{
    public class AchievementsTabMod : MelonMod
    {
        public override void OnUpdate()
        {
            // Escape only closes the panel while it is open, so the key still reaches the game
            // otherwise.
            if (AchievementsPanel.IsOpen && Input.GetKeyDown(KeyCode.Escape))
                AchievementsPanel.Close();
        }
    }
}
