/*
 * After the main menu controller's Start runs, a Harmony postfix clones the menu's STATS button,
 * or the QUESTS button when there is no STATS, into a new ACHIEVEMENTS button. The clone gets a
 * new label, pink tinting, a width widened to fit the longer word, and a click handler that
 * toggles the achievements panel. It is then placed below its source: at a measured offset under
 * STATS, or inserted into the QUESTS column with the buttons beneath pushed down. A clone that
 * already exists is detected by name so a reused menu does not get a second button. Exceptions
 * escaping the builder are logged instead of being rethrown into the menu's Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AchievementsTab
{
    /// <summary>
    /// Postfix on the controller's Start, so the button fields read through Traverse are already in
    /// place when the clone is built.
    /// </summary>
    [HarmonyPatch(typeof(MainMenuOptionsController), "Start")]
    public static class MainMenuStartPatch
    {
        public static void Postfix(MainMenuOptionsController __instance)
        {
            try
            {
                MenuTabBuilder.Build(__instance);
            }
            catch (Exception e)
            {
                MelonLogger.Error("Achievements Tab: menu button failed: " + e);
            }
        }
    }

    public static class MenuTabBuilder
    {
        /// <summary>
        /// Brightest images of the clone get PinkTop and all others get PinkBase, so the button
        /// keeps a light face over a darker base.
        /// </summary>
        private static readonly Color PinkTop = new Color(1f, 0.45f, 0.68f, 1f);
        private static readonly Color PinkBase = new Color(0.82f, 0.24f, 0.48f, 1f);

        public static void Build(MainMenuOptionsController controller)
        {
            GameObject statsGO = Traverse.Create(controller).Field("_statsGO").GetValue<GameObject>();
            GameObject questsGO = Traverse.Create(controller).Field("_challengesGO").GetValue<GameObject>();
            GameObject original = statsGO != null ? statsGO : questsGO;
            if (original == null)
            {
                MelonLogger.Warning("Achievements Tab: no menu button to clone.");
                return;
            }

            // Under STATS when there is one, otherwise under QUESTS.
            bool underStats = statsGO != null;
            // Matched as a substring of the upper-cased text, so "QUEST" also finds "QUESTS" and
            // "Quests".
            string label = underStats ? "STATS" : "QUEST";

            Transform parent = original.transform.parent;
            if (parent == null) return;
            // The clone is named "AchievementsOption" below, so a second Start on the same
            // hierarchy finds it and stops here.
            if (parent.Find("AchievementsOption") != null) return; // already built (menu reused)

            GameObject clone = UnityEngine.Object.Instantiate(original, parent);
            clone.name = "AchievementsOption";

            TextMeshProUGUI labelSource = null;
            TextMeshProUGUI cloneLabel = null;

            // labelSource ends as the last matching text in the untouched original; it is only
            // measured, never changed.
            foreach (TextMeshProUGUI t in original.GetComponentsInChildren<TextMeshProUGUI>(true))
                if (t.text != null && t.text.ToUpperInvariant().Contains(label))
                    labelSource = t;

            // Every matching text in the clone is renamed, and MenuFont is left holding the font
            // of the last one found.
            foreach (TextMeshProUGUI t in clone.GetComponentsInChildren<TextMeshProUGUI>(true))
                if (t.text != null && t.text.ToUpperInvariant().Contains(label))
                {
                    t.text = "ACHIEVEMENTS";
                    cloneLabel = t;
                    AchievementsPanel.MenuFont = t.font;
                }

            Image[] bgs = clone.GetComponentsInChildren<Image>(true);
            // Starts below any possible luma so the first image always sets the maximum; with no
            // images both loops do nothing.
            float maxLuma = -1f;
            foreach (Image img in bgs)
            {
                float luma = img.color.r * 0.299f + img.color.g * 0.587f + img.color.b * 0.114f;
                if (luma > maxLuma) maxLuma = luma;
            }
            foreach (Image img in bgs)
            {
                float luma = img.color.r * 0.299f + img.color.g * 0.587f + img.color.b * 0.114f;
                // Images within 0.08 of the brightest count as the top layer: with a maximum of
                // 0.90, an image at 0.85 gets PinkTop and one at 0.50 gets PinkBase. Alpha is
                // copied back so transparent parts stay transparent.
                Color tinted = (maxLuma - luma < 0.08f) ? PinkTop : PinkBase;
                tinted.a = img.color.a;
                img.color = tinted;
            }

            RectTransform srcRT = original.transform as RectTransform;
            RectTransform cloneRT = clone.transform as RectTransform;
            if (labelSource != null && cloneLabel != null && srcRT != null && cloneRT != null)
            {
                try
                {
                    cloneLabel.fontSize = labelSource.fontSize;
                    float srcWidth = labelSource.GetPreferredValues(labelSource.text).x;
                    float wantedWidth = cloneLabel.GetPreferredValues("ACHIEVEMENTS").x;
                    // Widens only when ACHIEVEMENTS measures wider than the source label; the
                    // srcWidth > 1 check keeps the ratio from dividing by zero or near-zero.
                    if (srcWidth > 1f && wantedWidth > srcWidth)
                    {
                        // With STATS measuring 60 and ACHIEVEMENTS 150, the ratio 2.5 is clamped
                        // to 2.4, so a 200-wide button becomes 480 wide.
                        float ratio = Mathf.Clamp(wantedWidth / srcWidth, 1f, 2.4f);
                        float baseWidth = srcRT.rect.width;
                        float cloneWidth = baseWidth * ratio;
                        cloneRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cloneWidth);
                        if (underStats)
                        {
                            // Grow leftwards so the right edge stays exactly as STATS is.
                            float extra = cloneWidth - baseWidth;
                            // Widening about the pivot pushes the right edge out by (1 - pivot.x)
                            // * extra; with pivot 0.5 and extra 280 the clone moves 140 left to
                            // cancel that.
                            cloneRT.anchoredPosition -= new Vector2((1f - cloneRT.pivot.x) * extra, 0f);
                        }
                    }
                }
                catch { /* cosmetic only */ }
            }

            Button button = clone.GetComponentInChildren<Button>(true);
            if (button != null)
            {
                // A fresh event drops the click handlers copied from the source button, so the
                // clone only toggles the panel instead of also opening STATS or QUESTS.
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(delegate { AchievementsPanel.Toggle(); });
            }

            if (underStats)
                PlaceUnderStats(controller, statsGO, clone);
            else
                InsertIntoStack(questsGO, clone);

            // The clone copies the source's active state, so it is switched on explicitly after
            // being positioned.
            clone.SetActive(true);
            AchievementsPanel.Build();
            MelonLogger.Msg(underStats
                ? "Achievements Tab: button added under STATS."
                : "Achievements Tab: button added under QUESTS.");
        }

        /// <summary>
        /// Sets the clone one step below STATS, using the STATS-to-collection spacing when it looks
        /// plausible, otherwise the STATS height plus 16.
        /// </summary>
        private static void PlaceUnderStats(MainMenuOptionsController controller, GameObject statsGO, GameObject clone)
        {
            RectTransform statsRT = statsGO.transform as RectTransform;
            RectTransform cloneRT = clone.transform as RectTransform;
            if (statsRT == null || cloneRT == null) return;

            float step = statsRT.rect.height + 16f;

            // Use the spacing to the collection button when it sits in the same column.
            try
            {
                GameObject collectionGO = Traverse.Create(controller).Field("_collectionGO").GetValue<GameObject>();
                RectTransform collectionRT = collectionGO != null ? collectionGO.transform as RectTransform : null;
                if (collectionRT != null && collectionRT.parent == statsRT.parent)
                {
                    // Positive when the collection button sits above STATS: STATS at y=-100 and
                    // collection at y=20 give a gap of 120, placing the clone at y=-220.
                    float gap = collectionRT.anchoredPosition.y - statsRT.anchoredPosition.y;
                    // Gaps outside 40 to 300 are treated as a different layout and keep the
                    // default step.
                    if (gap > 40f && gap < 300f)
                        step = gap;
                }
            }
            catch { /* fall back to one stack slot */ }

            cloneRT.anchoredPosition = new Vector2(
                cloneRT.anchoredPosition.x,
                statsRT.anchoredPosition.y - step
            );
            // Sibling order right after STATS keeps the clone next to it in the hierarchy and in
            // draw order.
            clone.transform.SetSiblingIndex(statsRT.GetSiblingIndex() + 1);
        }

        // If the column is a layout group the clone just takes a stack
        // slot; otherwise it is spaced in and the buttons below are nudged downward.
        private static void InsertIntoStack(GameObject questsGO, GameObject clone)
        {
            RectTransform questsRT = questsGO.transform as RectTransform;
            RectTransform cloneRT = clone.transform as RectTransform;
            Transform parent = questsGO.transform.parent;
            if (questsRT == null || cloneRT == null || parent == null) return;

            // A layout group positions children by sibling order, so moving the clone after QUESTS
            // is enough and no coordinates are set.
            if (parent.GetComponent<LayoutGroup>() != null)
            {
                clone.transform.SetSiblingIndex(questsRT.GetSiblingIndex() + 1);
                return;
            }

            float originalX = questsRT.anchoredPosition.x;
            float originalY = questsRT.anchoredPosition.y;

            // Slots below the QUEST button in the same column.
            List<RectTransform> lower = new List<RectTransform>();
            for (int i = 0; i < parent.childCount; i++)
            {
                RectTransform c = parent.GetChild(i) as RectTransform;
                if (c == null || c == questsRT || c == cloneRT) continue;
                Vector2 p = c.anchoredPosition;
                // Counts as below when within 60 units horizontally and more than 1 unit lower, so
                // buttons in other columns stay put.
                if (Mathf.Abs(p.x - originalX) < 60f && p.y < originalY - 1f)
                    lower.Add(c);
            }

            float step;
            if (lower.Count > 0)
            {
                // The nearest button below has the highest y: with QUESTS at 0 and buttons at -80
                // and -160, step is 80, the clone lands at -80, and those buttons move to -160 and
                // -240.
                float nearestY = lower.Max(c => c.anchoredPosition.y);
                step = originalY - nearestY;
            }
            else
            {
                // With nothing below to measure, the step is one button height plus a 24-unit
                // margin.
                step = questsRT.rect.height + 24f;
            }

            cloneRT.anchoredPosition = new Vector2(originalX, originalY - step);
            clone.transform.SetSiblingIndex(questsRT.GetSiblingIndex() + 1);
            foreach (RectTransform lt in lower)
                lt.anchoredPosition = new Vector2(lt.anchoredPosition.x, lt.anchoredPosition.y - step);
        }
    }
}
