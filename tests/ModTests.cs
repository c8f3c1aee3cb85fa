using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AchievementsTab;
using HarmonyLib;
using MelonLoader;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The overlay and the host's state are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModTests
{
    private static readonly string[] Menu = { "PLAY", "QUESTS", "COLLECTION", "STATS" };
    // Patches are applied once a run, as MelonLoader does.
    private static readonly MelonMod Mod = LoadOnce();

    private static MelonMod LoadOnce()
    {
        // This sets the culture for threads created later, while the constructor sets it on the
        // running thread, so the expected "12.5", "1,500" and "Jan 5, 2026" come out the same on
        // any machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        return Host.LoadMod("AchievementsTab");
    }

    public ModTests()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        SaveManager.Loaded = new SaveData { PercentageCompletion = "12.5" };
        ItemPools.LockedItems = new List<Type> { typeof(Inkwell) };
        SteamManager.Initialized = false;
        SteamUserStats.Achievements.Clear();
    }

    /// <summary>
    /// Child 0 is the "Options" column that the menu's Start builds. Find gives null when no child
    /// has the name, which MenuStartsWhenTheButtonCannotBeAdded relies on.
    /// </summary>
    private static RectTransform Option(MainMenuOptionsController menu, string name)
    {
        return (RectTransform)menu.transform.GetChild(0).Find(name);
    }

    private static GameObject Open()
    {
        MainMenuOptionsController menu = Host.ShowMenu(Menu, false);
        Host.Click(Option(menu, "AchievementsOption").gameObject);
        return menu.transform.GetChild(0).Find("AchievementsOption").gameObject;
    }

    /// <summary>
    /// Each row is keyed by its first text, the achievement name. ToDictionary throws on a
    /// duplicate name, so every call also checks that the names are unique.
    /// </summary>
    private static Dictionary<string, List<string>> Rows()
    {
        return Host.Children(GameObject.Find("Content").transform).Select(r => Host.Texts(r).ToList()).ToDictionary(t => t[0]);
    }

    private static List<string> Order()
    {
        return Host.Children(GameObject.Find("Content").transform).Select(r => Host.Texts(r).First()).ToList();
    }

    private static string Log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(console); }
        return log.ToString();
    }

    [Fact]
    public void ModLoadsAndItsPatchAddsOneButtonPerMenu()
    {
        Assert.IsType<AchievementsTabMod>(Mod);
        MainMenuOptionsController menu = Host.ShowMenu(Menu, false);
        Host.Start(menu);
        // The menu's second Start must still leave exactly one ACHIEVEMENTS option in the column.
        Assert.Single(Host.Children(menu.transform.GetChild(0)), t => t.gameObject.name == "AchievementsOption");
    }

    [Fact]
    public void ButtonIsClonedUnderStats()
    {
        MainMenuOptionsController menu = Host.ShowMenu(Menu, false);
        RectTransform stats = Option(menu, "STATSOption"), clone = Option(menu, "AchievementsOption");
        Assert.Equal(stats.GetSiblingIndex() + 1, clone.GetSiblingIndex());
        // One step below STATS, the step being COLLECTION's gap above it.
        Assert.Equal(stats.anchoredPosition.y - 88, clone.anchoredPosition.y);
        Assert.Equal(new[] { "ACHIEVEMENTS" }, Host.Texts(clone));
        Assert.Equal(new[] { "STATS" }, Host.Texts(stats));
        // The images come in this order, the option body first and then its "Top" child, because
        // an object's own components are listed before its children's.
        Assert.Equal(new[] { new Color(0.82f, 0.24f, 0.48f, 1f), new Color(1f, 0.45f, 0.68f, 1f) },
            clone.gameObject.GetComponentsInChildren<Image>(true).Select(i => i.color));
        // Widened leftwards: the right edge stays where STATS has it.
        Assert.True(clone.rect.width > stats.rect.width);
        // STATS is 220 wide at x 0, so its right edge is at 110. The clone's centre must sit half
        // its extra width to the left, to within 3 decimals.
        Assert.Equal(stats.anchoredPosition.x + stats.rect.width / 2, clone.anchoredPosition.x + clone.rect.width / 2, 3);

        Host.Click(clone.gameObject);
        Assert.True(AchievementsPanel.IsOpen);
        Assert.Null(menu.OpenedScreen);
        Host.Click(stats.gameObject);
        Assert.Equal("STATS", menu.OpenedScreen);
    }

    [Fact]
    public void OverlayOpensAndCloses()
    {
        GameObject option = Open();
        Assert.True(Host.IsOpen());
        // A second click on the option closes the overlay that the first click opened.
        Host.Click(option);
        Assert.False(Host.IsOpen());
        Host.Click(option);
        Host.Click(GameObject.Find("CloseButton"));
        Assert.False(Host.IsOpen());
        Host.Click(option);
        // A frame with no key leaves the overlay open, and Escape closes it.
        Host.Frame(Mod, KeyCode.None);
        Assert.True(Host.IsOpen());
        Host.Frame(Mod, KeyCode.Escape);
        Assert.False(Host.IsOpen());
    }

    [Fact]
    public void ListShowsEveryAchievementWithItsState()
    {
        SaveManager.Loaded.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(BookwormAchievement), DateUnlocked = new DateTime(2026, 1, 5) });
        SteamManager.Initialized = true;
        SteamUserStats.Achievements["ACH_FAIRY_SHEPHERD"] = true;
        Open();
        Dictionary<string, List<string>> rows = Rows();
        // The 2 unlocked are Bookworm from the save and Fairy Shepherd, which counts only because
        // Steam is initialized and reports it achieved.
        Assert.Equal("Unlocked 2 of 16  ·  Save completion 12.5%", Host.Texts(GameObject.Find("Subtitle").transform).Single());
        Assert.Equal(new[] { "Bookworm", "Win a run with Jane", "Unlocks: Magnifier", "UNLOCKED Jan 5, 2026" }, rows["Bookworm"]);
        Assert.Equal(new[] { "Secret Word", "Hidden achievement — unlock it to reveal how.", "LOCKED" }, rows["Secret Word"]);
        Assert.Equal("UNLOCKED", rows["Fairy Shepherd"].Last());
        Assert.Equal("LOCKED", rows["Speedrun Jane"].Last());
        // One Million has a class of its own, so its extra is not listed again.
        Assert.Equal(16, rows.Count);

        // Steam is turned off and the save gains Secret Word. Closing and reopening then shows the
        // list rebuilt from the new state: the description is revealed and Fairy Shepherd is
        // locked again.
        SaveManager.Loaded.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(SecretWordAchievement) });
        SteamManager.Initialized = false;
        Host.Click(GameObject.Find("AchievementsOption"));
        Host.Click(GameObject.Find("AchievementsOption"));
        Assert.Equal("Play the word SECRET", Rows()["Secret Word"][1]);
        Assert.Equal("LOCKED", Rows()["Fairy Shepherd"].Last());
    }

    [Fact]
    public void SortButtonCyclesTheThreeOrders()
    {
        SaveManager.Loaded.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(FirstWordAchievement), DateUnlocked = new DateTime(2026, 1, 5) });
        SaveManager.Loaded.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(SecretWordAchievement), DateUnlocked = new DateTime(2026, 2, 5) });
        Open();
        GameObject sort = GameObject.Find("SortButton");
        RectTransform content = (RectTransform)GameObject.Find("Content").transform;
        float height = content.sizeDelta.y;
        // The default order puts unlocked rows first, newest unlock first: Secret Word (Feb 5)
        // before First Word (Jan 5), and then the locked Bookworm.
        Assert.Equal(new[] { "Sort: Unlocked first", "Secret Word", "First Word", "Bookworm" }, Host.Texts(sort.transform).Concat(Order().Take(3)));
        Host.Click(sort);
        // The old rows, destroyed only at the end of the frame, take no room in the new list.
        Assert.Equal(height, content.sizeDelta.y);
        Assert.Equal(new[] { "Sort: Locked first", "Bookworm", "Cache 'Em All" }, Host.Texts(sort.transform).Concat(Order().Take(2)));
        // In locked-first order, the two unlocked rows take the last places, 15 and 16 of 16,
        // still newest first.
        Assert.Equal(new[] { "Secret Word", "First Word" }, Order().Skip(14));
        Host.Click(sort);
        // The name order ignores case and compares by ordinal, not by culture.
        Assert.Equal(Order().OrderBy(n => n, StringComparer.OrdinalIgnoreCase), Order());
        Assert.Equal("Sort: Name A-Z", Host.Texts(sort.transform).Single());
        Host.Click(sort);
        Assert.Equal(new[] { "Sort: Unlocked first", "Secret Word" }, Host.Texts(sort.transform).Concat(Order().Take(1)));
    }

    [Fact]
    public void LockedTrackedRowsShowProgress()
    {
        SaveManager.Loaded.HistoricRuns.Add(new GuttedHistoricRun
        {
            LongestWord = new HistoricWord { Tiles = Enumerable.Repeat("E", 25).ToList() },
            BestModifiedScoreWord = new HistoricWord { Score = new HistoricScore { Score = 250000 } }
        });
        Open();
        Dictionary<string, List<string>> rows = Rows();
        // The best score of 250,000 out of 1,000,000 gives a fraction of 0.25, shown as 25%.
        Assert.Equal(new[] { "bar 0.25", "25%  ·  250,000 / 1,000,000", "LOCKED" }, rows["One Million"].Skip(2));
        // No progress yet: no bar.
        Assert.Equal(new[] { "Lord of the Flies", "Beat the final boss with every character", "LOCKED" }, rows["Lord of the Flies"]);
        // Its tracker at the target unlocks the extra without Steam.
        Assert.Equal(new[] { "Twenty-Five Tiles", "Submit a word using 25 or more tiles", "UNLOCKED" }, rows["Twenty-Five Tiles"]);
    }

    [Fact]
    public void ButtonFeelFollowsThePointer()
    {
        Open();
        GameObject sort = GameObject.Find("SortButton");
        PointerEventData pointer = new PointerEventData();
        ExecuteEvents.Execute(sort, pointer, ExecuteEvents.pointerEnterHandler);
        // Entering sets the scale to 1.06, pressing sets it to 0.94, and leaving goes back to 1
        // while the button is still held down.
        Assert.True(sort.transform.localScale.x > 1f);
        ExecuteEvents.Execute(sort, pointer, ExecuteEvents.pointerDownHandler);
        Assert.True(sort.transform.localScale.x < 1f);
        ExecuteEvents.Execute(sort, pointer, ExecuteEvents.pointerExitHandler);
        Assert.Equal(1f, sort.transform.localScale.x);
    }

    [Fact]
    public void WithoutStatsTheButtonGoesUnderQuests()
    {
        string[] labels = { "PLAY", "QUESTS", "COLLECTION" };
        MainMenuOptionsController stacked = Host.ShowMenu(labels, true);
        RectTransform quests = Option(stacked, "QUESTSOption"), clone = Option(stacked, "AchievementsOption");
        Assert.Equal(quests.GetSiblingIndex() + 1, clone.GetSiblingIndex());
        // In the layout-group menu the clone takes QUESTS's y as copied. In the free menu below
        // it, the later siblings move down one step.
        Assert.Equal(quests.anchoredPosition.y, clone.anchoredPosition.y);

        MainMenuOptionsController free = Host.ShowMenu(labels, false);
        // In child order these are PLAY 0, QUESTS -88, the clone -176 and COLLECTION moved from
        // -176 to -264.
        Assert.Equal(new[] { 0f, -88f, -176f, -264f }, Host.Children(free.transform.GetChild(0)).Select(t => ((RectTransform)t).anchoredPosition.y));
        Assert.Equal("ACHIEVEMENTS", Host.Texts(free.transform.GetChild(0).GetChild(2)).Single());
    }

    private static void Fail() { throw new InvalidOperationException("boom"); }

    [Fact]
    public void MenuStartsWhenTheButtonCannotBeAdded()
    {
        MainMenuOptionsController menu = null;
        // With only PLAY there is neither STATS nor QUESTS to clone, so a warning is logged and no
        // option is added.
        Assert.Contains("[Warning] Achievements Tab: no menu button to clone.", Log(() => menu = Host.ShowMenu(new[] { "PLAY" }, false)));
        Assert.Null(Option(menu, "AchievementsOption"));

        // UnpatchAll with this id removes only this test's prefix and leaves the mod's own patches
        // in place.
        Harmony harmony = new Harmony("tests");
        MethodInfo build = AccessTools.Method(typeof(MenuTabBuilder), "Build");
        // The prefix throws before Build runs. The test expects the error to be logged and the
        // menu to be built regardless.
        harmony.Patch(build, prefix: new HarmonyMethod(typeof(ModTests), nameof(Fail)));
        try
        {
            Assert.Contains("[Error] Achievements Tab: menu button failed: System.InvalidOperationException: boom", Log(() => menu = Host.ShowMenu(Menu, false)));
            Assert.NotNull(Option(menu, "STATSOption"));
        }
        finally { harmony.UnpatchAll("tests"); }
    }

    [Fact]
    public void ProgressInfoFractionAndText()
    {
        // A current value above the target clamps to 1, and a target of 0 gives 0 rather than a
        // division by zero.
        Assert.Equal(1, new ProgressInfo { Current = 5, Target = 2 }.Fraction);
        Assert.Equal(0, new ProgressInfo { Current = 5, Target = 0 }.Fraction);
        // A percent value keeps one decimal (3.46 becomes 3.5%), and a whole number drops it
        // (10%).
        Assert.Equal("3.5%", new ProgressInfo { Current = 3.46, Target = 100, IsPercent = true }.Text);
        Assert.Equal("10%", new ProgressInfo { Current = 10, Target = 100, IsPercent = true }.Text);
        // A count shows its percentage first: 1 / 40 = 0.025, shown as 2.5%.
        Assert.Equal("2.5%  ·  1 / 40", new ProgressInfo { Current = 1, Target = 40 }.Text);
        Assert.Equal("75%  ·  1,500 / 2,000", new ProgressInfo { Current = 1500, Target = 2000 }.Text);
    }

    [Fact]
    public void ProgressTrackersReadTheSave()
    {
        // An achievement with no tracker gives null.
        Assert.Null(ProgressTrackers.GetProgress("ACH_FIRST_WORD"));
        SaveManager.Loaded.HistoricRuns.Add(new GuttedHistoricRun { BestModifiedScoreWord = new HistoricWord { Score = new HistoricScore { IsInfinite = true } } });
        // An infinite best score counts as the full target.
        Assert.Equal(1, ProgressTrackers.GetProgress("ACH_ONE_BILLION").Fraction);
        SaveManager.Loaded.HistoricRuns = null;
        // A null list of runs gives null progress rather than an exception.
        Assert.Null(ProgressTrackers.GetProgress("ACH_ONE_BILLION"));
    }
}
