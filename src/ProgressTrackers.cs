/*
 * Turns save data into progress figures for seven achievements, selected by their Steam name. Each
 * case reads counts or scores from the save and wraps them in a ProgressInfo, whose Fraction and
 * Text turn Current and Target into a capped ratio and a display string. Unknown names, an
 * unparsable completion percentage, a null locked-item list and any exception all yield null,
 * meaning no progress is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AchievementsTab
{
    // How far you are towards an achievement as real numbers. Achievements
    // without a tracked save stat get no progress.
    public class ProgressInfo
    {
        public double Current;
        public double Target;
        // true when Current/Target are already in percent (completion %)
        public bool IsPercent;

        /// <summary>
        /// Capped at 1 so overshoot shows as complete (30 of 25 tiles gives 1.0); a Target of zero
        /// or less gives 0 instead of dividing.
        /// </summary>
        public double Fraction => Target > 0 ? Math.Min(1.0, Current / Target) : 0;

        public string Text
        {
            get
            {
                double pct = IsPercent ? Current : Fraction * 100.0;
                // One decimal below 10%: 1 of 25 shows "4.0%  ·  1 / 25", while 3 of 25 shows "12%
                // ·  3 / 25".
                string pctStr = pct >= 10 ? pct.ToString("0") : pct.ToString("0.0");
                // Percent mode shows only the percentage; counts are truncated to whole numbers
                // with thousands separators.
                return IsPercent ? pctStr + "%" : pctStr + "%  ·  " + ((long)Current).ToString("N0") + " / " + ((long)Target).ToString("N0");
            }
        }
    }

    public static class ProgressTrackers
    {
        public static ProgressInfo GetProgress(string steamName)
        {
            try
            {
                switch (steamName)
                {
                    // 100% completion — the save's real percentage
                    case "ACH_ONE_HUNDRED":
                        double pct;
                        // The completion string is parsed with the current culture; if it does not
                        // parse, no progress is given.
                        if (double.TryParse(SaveManager.GetPercentageCompletion(), out pct))
                            return new ProgressInfo { Current = pct, Target = 100, IsPercent = true };
                        return null;

                    // Complete every challenge
                    case "ACH_QUESTING_ADVENTURER":
                        int total = ChallengeRuns.ChallengeSteamAchievementNames.Count;
                        // Only completed challenge types that have an entry in the Steam name
                        // table count, so done cannot exceed total from unrelated types.
                        int done = SaveManager.GetCompletedChallengeTypes().Count(t => ChallengeRuns.ChallengeSteamAchievementNames.ContainsKey(t));
                        return new ProgressInfo { Current = done, Target = total };

                    // Unlock every item
                    case "ACH_CACHE_EM_ALL":
                        List<Type> locked = ItemPools.GetLockedItems();
                        if (locked == null) return null;
                        // The item total counts every concrete Item subclass in Item's assembly by
                        // reflection; unlocked items are that total minus the locked list.
                        int all = Assembly.GetAssembly(typeof(Item)).GetTypes()
                            .Count(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Item)));
                        return new ProgressInfo { Current = all - locked.Count, Target = all };

                    // Beat the final boss with every character
                    case "ACH_LORD_OF_THE_FLIES":
                        return new ProgressInfo { Current = SaveManager.GetCharacterHasBeatenFinalBossAmount(), Target = Character.GetAllCharacters().Count };

                    // Score one million or one billion points on a single word
                    case "ACH_ONE_MILLION":
                        return BestWordProgress(1000000);
                    case "ACH_ONE_BILLION":
                        return BestWordProgress(1000000000L);

                    // Play a single word of twenty-five or more tiles
                    case "ACH_TWENTY_FIVE_TILES":
                        int longest = 0;
                        foreach (GuttedHistoricRun run in SaveManager.GetHistoricRuns())
                            if (run?.LongestWord?.Tiles != null) longest = Math.Max(longest, run.LongestWord.Tiles.Count);
                        return new ProgressInfo { Current = longest, Target = 25 };
                }
            }
            catch { /* no explicit stat to show */ }
            // Reached for names outside the switch and after any exception inside it.
            return null;
        }

        private static ProgressInfo BestWordProgress(long target)
        {
            long best = 0;
            foreach (GuttedHistoricRun run in SaveManager.GetHistoricRuns())
            {
                HistoricWord w = run?.BestModifiedScoreWord;
                if (w?.Score == null) continue;
                // An infinite score meets any target, so it fills the bar and ends the search.
                if (w.Score.IsInfinite) { best = target; break; }
                if (w.Score.Score > best) best = w.Score.Score;
            }
            return new ProgressInfo { Current = best, Target = target };
        }
    }
}
