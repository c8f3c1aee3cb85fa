// Stand-in for the game's own assembly, written from what the mod calls: the main menu, the save,
// the Steam manager and a few of the game's achievements, items, characters and challenges for the
// mod to reflect over. The host loads a save into it.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The main menu's column of option buttons, built in Start for the labels the scene
/// gives it.</summary>
public class MainMenuOptionsController : MonoBehaviour
{
    public string[] Labels = { "PLAY", "QUESTS", "COLLECTION", "STATS" };
    public bool UseLayoutGroup;
    public TMP_FontAsset Font = new TMP_FontAsset { name = "MenuFont" };
    /// <summary>The screen that the last click on an option opened.</summary>
    public string OpenedScreen;

    private GameObject _statsGO;
    private GameObject _challengesGO;
    private GameObject _collectionGO;

    private void Start()
    {
        // The column is built once; a reused menu keeps its buttons.
        if (transform.childCount > 0) return;
        GameObject column = new GameObject("Options", typeof(RectTransform));
        column.transform.SetParent(transform, false);
        if (UseLayoutGroup) column.AddComponent<VerticalLayoutGroup>().spacing = 24;
        for (int i = 0; i < Labels.Length; i++)
        {
            string label = Labels[i];
            GameObject option = new GameObject(label + "Option", typeof(RectTransform), typeof(Image), typeof(Button));
            option.transform.SetParent(column.transform, false);
            RectTransform rt = (RectTransform)option.transform;
            rt.sizeDelta = new Vector2(220, 64);
            rt.anchoredPosition = new Vector2(0, -88 * i);
            option.GetComponent<Image>().color = new Color(0.2f, 0.24f, 0.36f);
            GameObject top = new GameObject("Top", typeof(RectTransform), typeof(Image));
            top.transform.SetParent(option.transform, false);
            top.GetComponent<Image>().color = new Color(0.36f, 0.42f, 0.6f);
            GameObject text = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            text.transform.SetParent(option.transform, false);
            TextMeshProUGUI tmp = text.GetComponent<TextMeshProUGUI>();
            tmp.text = label;
            tmp.font = Font;
            tmp.fontSize = 32;
            option.GetComponent<Button>().onClick.AddListener(delegate { OpenedScreen = label; });
            if (label == "STATS") _statsGO = option;
            if (label == "QUESTS") _challengesGO = option;
            if (label == "COLLECTION") _collectionGO = option;
        }
    }
}

/// <summary>What a save holds, as far as the mod reads it.</summary>
public class SaveData
{
    public string PercentageCompletion = "0";
    public List<UnlockedAchievement> Achievements = new List<UnlockedAchievement>();
    public List<ChallengeType> CompletedChallengeTypes = new List<ChallengeType>();
    public int CharactersThatBeatFinalBoss;
    public List<GuttedHistoricRun> HistoricRuns = new List<GuttedHistoricRun>();
}

public static class SaveManager
{
    /// <summary>The loaded save; the host sets it.</summary>
    public static SaveData Loaded = new SaveData();

    public static List<UnlockedAchievement> GetAchievements() { return Loaded.Achievements; }
    public static string GetPercentageCompletion(SaveData save = null) { return (save ?? Loaded).PercentageCompletion; }
    public static List<ChallengeType> GetCompletedChallengeTypes() { return Loaded.CompletedChallengeTypes; }
    public static int GetCharacterHasBeatenFinalBossAmount() { return Loaded.CharactersThatBeatFinalBoss; }
    public static List<GuttedHistoricRun> GetHistoricRuns() { return Loaded.HistoricRuns; }
}

public static class SteamManager
{
    /// <summary>Whether the Steam client is running; the host sets it.</summary>
    public static bool Initialized { get; set; }
}

public class UnlockedAchievement
{
    public Type AchievementType;
    public DateTime DateUnlocked;
}

public class GuttedHistoricRun
{
    public HistoricWord LongestWord;
    public HistoricWord BestModifiedScoreWord;
}

public class HistoricWord
{
    public List<string> Tiles;
    public HistoricScore Score;
}

public class HistoricScore
{
    public long Score;
    public bool IsInfinite;
}

public abstract class Achievement
{
    public abstract string Name { get; }
    public abstract string Description { get; }
    public virtual bool IsDescriptionHidden => false;
    public virtual string SteamAchievementName => null;
    public virtual Type TypeOfItemUnlocked => null;
    public virtual string GetDescription() { return Description; }
}

public class FirstWordAchievement : Achievement
{
    public override string Name => "First Word";
    public override string Description => "Submit your first word";
    public override string SteamAchievementName => "ACH_FIRST_WORD";
}

public class SecretWordAchievement : Achievement
{
    public override string Name => "Secret Word";
    public override string Description => "Play the word SECRET";
    public override bool IsDescriptionHidden => true;
    public override string SteamAchievementName => "ACH_SECRET_WORD";
}

public class BookwormAchievement : Achievement
{
    public override string Name => "Bookworm";
    public override string Description => "Win a run with Jane";
    public override string SteamAchievementName => "ACH_BOOKWORM";
    public override Type TypeOfItemUnlocked => typeof(Magnifier);
}

public class OneMillionAchievement : Achievement
{
    public override string Name => "One Million";
    public override string Description => "Score 1,000,000 or more with a single word";
    public override string SteamAchievementName => "ACH_ONE_MILLION";
}

public abstract class Item
{
    public abstract string Name { get; }
}

public class Magnifier : Item { public override string Name => "Magnifier"; }
public class LuckyCoin : Item { public override string Name => "Lucky Coin"; }
public class Inkwell : Item { public override string Name => "Inkwell"; }

public static class ItemPools
{
    /// <summary>The items still locked, by type; the host sets them.</summary>
    public static List<Type> LockedItems = new List<Type>();
    public static List<Type> GetLockedItems() { return LockedItems; }
}

public class Character
{
    public string Name;

    public static List<Character> GetAllCharacters()
    {
        return new List<Character> { new Character { Name = "Jane" }, new Character { Name = "Mat" }, new Character { Name = "Niz" } };
    }
}

public enum ChallengeType { NoVowels, ShortWordsOnly, OneLife }

public static class ChallengeRuns
{
    public static readonly Dictionary<ChallengeType, string> ChallengeSteamAchievementNames = new Dictionary<ChallengeType, string>
    {
        { ChallengeType.NoVowels, "ACH_CHALLENGE_NO_VOWELS" },
        { ChallengeType.ShortWordsOnly, "ACH_CHALLENGE_SHORT_WORDS" },
        { ChallengeType.OneLife, "ACH_CHALLENGE_ONE_LIFE" }
    };
}
