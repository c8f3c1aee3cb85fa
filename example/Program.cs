// The start: plays the host's part for the mod. MelonLoader's part: load the mod's assembly, read
// its [assembly: MelonInfo], create the mod it names and apply its Harmony patches. The game's part:
// load the save given as the one argument, show the main menu and call its Start, click, press keys,
// and print what is on screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using HarmonyLib;
using MelonLoader;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Main expects the save file's path as its first argument and returns 1 when the mod does not
    /// load. The mod is loaded and its patches applied before the save is read and the menu is
    /// shown, so the patched code is already in place when the menu's Start runs.
    /// </summary>
    public static int Main(string[] args)
    {
        MelonMod mod = LoadMod("AchievementsTab");
        if (mod == null) return 1;
        LoadSave(File.ReadAllText(args[0]));
        MainMenuOptionsController menu = ShowMenu(new[] { "PLAY", "QUESTS", "COLLECTION", "STATS" }, false);

        Console.WriteLine("\nMain menu:");
        // The options are children of the menu's first child. Each line shows the option's first
        // text, left-aligned in 13 columns, then its anchored position and width.
        foreach (RectTransform option in Children(menu.transform.GetChild(0)))
            Console.WriteLine($"  {Texts(option).First(),-13} at ({option.anchoredPosition.x}, {option.anchoredPosition.y}), width {option.rect.width}");

        Click(GameObject.Find("AchievementsOption"));
        Transform content = GameObject.Find("Content").transform;
        Console.WriteLine($"\nClicked ACHIEVEMENTS (list {((RectTransform)content).sizeDelta.y} high):");
        // The Panel texts are printed with the Content subtree skipped, so the rows are not listed
        // twice; the next line prints each row's texts joined by bars.
        foreach (string text in Texts(GameObject.Find("Panel").transform, content)) Console.WriteLine("  " + text);
        foreach (Transform row in Children(content)) Console.WriteLine("    " + string.Join(" | ", Texts(row)));

        GameObject sort = GameObject.Find("SortButton");
        // The sort button's label is read again after each of the two clicks, so each heading
        // shows the label as it stands after that click.
        for (int i = 0; i < 2; i++)
        {
            Click(sort);
            Console.WriteLine($"\nClicked {Texts(sort.transform).First()} (list {((RectTransform)content).sizeDelta.y} high):");
            foreach (Transform row in Children(content))
                Console.WriteLine($"    {Texts(row).First()} | {Texts(row).Last()}");
        }

        // Only a pointer-enter event is sent, with no exit after it, so the scale printed is the
        // one the enter handler left.
        ExecuteEvents.Execute(sort, new PointerEventData(), ExecuteEvents.pointerEnterHandler);
        Console.WriteLine($"\nPointer over the sort button: scale {sort.transform.localScale.x}");
        Click(GameObject.Find("CloseButton"));
        // The overlay counts as open only while an object named AchievementsTabCanvas can be
        // found.
        Console.WriteLine("Clicked X: overlay " + (IsOpen() ? "open" : "closed"));
        Click(GameObject.Find("AchievementsOption"));
        Console.WriteLine("Clicked ACHIEVEMENTS: overlay " + (IsOpen() ? "open" : "closed"));
        // Escape goes through the mod's OnUpdate rather than an event, so the key is handled only
        // inside a Frame.
        Frame(mod, KeyCode.Escape);
        Console.WriteLine("Pressed Escape: overlay " + (IsOpen() ? "open" : "closed"));
        return 0;
    }

    /// <summary>MelonLoader's part: an assembly loads as a mod only when it names its MelonMod in
    /// [assembly: MelonInfo]; its Harmony patches are applied then.</summary>
    public static MelonMod LoadMod(string assemblyName)
    {
        // The assembly is looked up by its name, not by a file path.
        Assembly assembly = Assembly.Load(assemblyName);
        MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
        // Without the attribute, no instance is created and no patches are applied.
        if (info == null)
        {
            Console.WriteLine(assemblyName + " is not a registered mod; not loaded.");
            return null;
        }
        // The type the attribute names is created with its parameterless constructor.
        MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        // The attribute's Name is used as the Harmony id, and PatchAll applies the patch classes
        // found in the mod's assembly.
        new Harmony(info.Name).PatchAll(assembly);
        Console.WriteLine($"Loaded {info.Name} {info.Version} by {info.Author}");
        return mod;
    }

    /// <summary>
    /// These records give the save file its shape.
    /// </summary>
    private record SaveFile(string Completion, List<Unlock> Unlocked, List<ChallengeType> CompletedChallenges,
        List<string> LockedItems, int CharactersBeatFinalBoss, List<Run> Runs, SteamClient Steam);
    private record Unlock(string Achievement, DateTime Date);
    private record Run(long BestWordScore, bool Infinite, string LongestWord);
    private record SteamClient(bool Running, Dictionary<string, bool> Achievements);

    /// <summary>The game's part: what the save and the Steam client hold, from a save file.</summary>
    public static void LoadSave(string json)
    {
        // With the web defaults, JSON keys match the property names in camelCase without regard to
        // case. For example, "completion" fills Completion. The enum converter reads each
        // challenge type by its name instead of its number.
        JsonSerializerOptions options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        SaveFile save = JsonSerializer.Deserialize<SaveFile>(json, options);
        // Achievement and item names in the save are full type names, resolved in the game's
        // assembly. Assembly.GetType returns null for a name it does not find.
        Assembly game = typeof(SaveManager).Assembly;
        SaveManager.Loaded = new SaveData
        {
            PercentageCompletion = save.Completion,
            Achievements = save.Unlocked.Select(u => new UnlockedAchievement { AchievementType = game.GetType(u.Achievement), DateUnlocked = u.Date }).ToList(),
            CompletedChallengeTypes = save.CompletedChallenges,
            CharactersThatBeatFinalBoss = save.CharactersBeatFinalBoss,
            HistoricRuns = save.Runs.Select(r => new GuttedHistoricRun
            {
                LongestWord = new HistoricWord { Tiles = r.LongestWord.Select(c => c.ToString()).ToList() },
                BestModifiedScoreWord = new HistoricWord { Score = new HistoricScore { Score = r.BestWordScore, IsInfinite = r.Infinite } }
            }).ToList()
        };
        ItemPools.LockedItems = save.LockedItems.Select(game.GetType).ToList();
        SteamManager.Initialized = save.Steam.Running;
        // The achievement table is static and is what GetAchievement reads. It is cleared first so
        // that entries from an earlier load do not remain.
        SteamUserStats.Achievements.Clear();
        foreach (KeyValuePair<string, bool> a in save.Steam.Achievements) SteamUserStats.Achievements[a.Key] = a.Value;
    }

    /// <summary>The main menu comes up with these options, and Unity calls its Start.</summary>
    public static MainMenuOptionsController ShowMenu(string[] labels, bool layoutGroup)
    {
        MainMenuOptionsController menu = new GameObject("MainMenu", typeof(RectTransform)).AddComponent<MainMenuOptionsController>();
        menu.Labels = labels;
        menu.UseLayoutGroup = layoutGroup;
        Start(menu);
        return menu;
    }

    public static void Start(MonoBehaviour behaviour)
    {
        // Start is a non-public instance method that Unity would normally call, so it is found and
        // invoked by reflection.
        behaviour.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(behaviour, null);
        UnityEngine.Object.EndFrame();
    }

    public static void Click(GameObject target)
    {
        ExecuteEvents.Execute(target, new PointerEventData(), ExecuteEvents.pointerClickHandler);
        UnityEngine.Object.EndFrame();
    }

    /// <summary>One frame with the key pressed: MelonLoader calls the mod's OnUpdate.</summary>
    public static void Frame(MelonMod mod, KeyCode key)
    {
        // The key counts as pressed only during this one OnUpdate call. It is reset to None before
        // the frame ends, so later frames do not see it.
        Input.KeyDownThisFrame = key;
        mod.OnUpdate();
        Input.KeyDownThisFrame = KeyCode.None;
        UnityEngine.Object.EndFrame();
    }

    public static bool IsOpen() { return GameObject.Find("AchievementsTabCanvas") != null; }

    /// <summary>
    /// Range reads childCount once, when the call is made, and the children are then fetched by
    /// index as the sequence is enumerated.
    /// </summary>
    public static IEnumerable<Transform> Children(Transform t) { return Enumerable.Range(0, t.childCount).Select(t.GetChild); }

    /// <summary>The active texts under an object in order, with the fill of each progress bar.</summary>
    public static IEnumerable<string> Texts(Transform t, Transform skip = null)
    {
        // An inactive object, or the skipped transform, ends the walk for its whole subtree.
        if (!t.gameObject.activeSelf || t == skip) yield break;
        TextMeshProUGUI text = t.GetComponent<TextMeshProUGUI>();
        if (text != null) yield return text.text.Replace("\n", " ");
        Image image = t.GetComponent<Image>();
        // Only filled images are reported, with two decimals: a fill of 0.5 prints as "bar 0.50".
        if (image != null && image.type == Image.Type.Filled) yield return $"bar {image.fillAmount:0.00}";
        foreach (Transform child in Children(t))
            foreach (string s in Texts(child, skip)) yield return s;
    }
}
