/*
 * Builds a screen-space overlay that lists achievements in a scrolling panel and rebuilds its rows
 * each time it is shown or re-sorted. Build creates the whole hierarchy once and leaves it hidden;
 * Toggle shows it and calls Refresh, which gathers rows from the save, reflection and Steam,
 * orders them and hands each one to BuildRow. The static fields _root, _contentRT, _subtitle,
 * _sortLabel and _sortMode are shared by all of these methods. Build must run first: Toggle and
 * Refresh do nothing while those fields are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using MelonLoader;
using TMPro;
using Steamworks;

namespace AchievementsTab
{
	/// <summary>
	/// A full-screen "Achievements" overlay listing every achievement with its unlock state,
	/// sortable by unlocked first / locked first / name, with progress bars for count-based ones.
	///
	/// The roster comes from reflecting over every Achievement subclass in the game's assembly
	/// (names, descriptions, hidden descriptions, Steam API names, unlocked items); unlocked
	/// state + unlock date come from SaveManager.GetAchievements(); a few Steam-only
	/// achievements without a class of their own are checked against Steam directly.
	/// </summary>
	public static class AchievementsPanel
	{
		/// <summary>Font applied to every text element when set.</summary>
		public static TMP_FontAsset MenuFont;

		/// <summary>
		/// Canvas object created by Build; it stays null until then, and IsOpen, Toggle and Close
		/// all test it before touching it.
		/// </summary>
		private static GameObject _root;
		/// <summary>
		/// Parent of the row objects; Refresh empties it and fills it again on every call.
		/// </summary>
		private static RectTransform _contentRT;
		private static TextMeshProUGUI _subtitle;

		public static bool IsOpen => _root != null && _root.activeSelf;

		/// <summary>Soft-edged rounded-rect with a white tint, so panels, rows and buttons take
		/// their colour from the Image's tint.</summary>
		private static Sprite _roundedSprite;
		/// <summary>
		/// Built on first access and cached in the static field, so every Image shares one texture.
		/// Each pixel's alpha comes from its distance to the nearest corner circle centre.
		/// </summary>
		private static Sprite RoundedSprite
		{
			get
			{
				if (_roundedSprite == null)
				{
					const int size = 64;
					const float radius = 16f;
					Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
					Color[] pixels = new Color[size * size];
					for (int y = 0; y < size; y++)
					{
						for (int x = 0; x < size; x++)
						{
							// dx is how far x lies outside the inner band [radius, size-1-radius];
							// it is 0 inside. For example, x=0 gives 16, x=20 gives 0 and x=63
							// gives 16.
							float dx = Mathf.Max(radius - x, 0, x - (size - 1 - radius));
							float dy = Mathf.Max(radius - y, 0, y - (size - 1 - radius));
							float dist = Mathf.Sqrt(dx * dx + dy * dy);
							// The +0.5 gives a one-pixel soft edge. At (0,30) dist is 16, so alpha
							// is 0.5. At the corner (0,0) dist is about 22.6, so alpha is 0. At
							// (20,20) dist is 0, so alpha is 1.
							float alpha = Mathf.Clamp01(radius - dist + 0.5f);
							pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
						}
					}
					tex.SetPixels(pixels);
					tex.Apply();
					// A 16px border on every side lets Sliced images stretch the middle while
					// keeping the corners intact at any size.
					Vector4 border = new Vector4(radius, radius, radius, radius);
					_roundedSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.Tight, border);
				}
				return _roundedSprite;
			}
		}

		/// <summary>
		/// The order of these values must match SortNames, because CycleSort and UpdateSortLabel
		/// convert between the enum and indexes into that array.
		/// </summary>
		private enum SortMode { UnlockedFirst, LockedFirst, NameAZ }

		/// <summary>
		/// One flattened entry per displayed achievement, filled from either a game class or an
		/// ExtraAchievements tuple.
		/// </summary>
		private class Row
		{
			public string Name;
			public string Description;
			public string UnlocksItem;
			public bool Unlocked;
			public DateTime? UnlockedDate;
			/// <summary>Progress tracker info - null for achievements without one.</summary>
			public ProgressInfo Progress;
			/// <summary>Progress fraction, or -1 when there is no tracker.</summary>
			public double ProgressFraction => Progress != null ? Progress.Fraction : -1;
		}

		// Steam achievements without an Achievement class of their own - their state comes
		// straight from Steam or from a progress tracker.
		private static readonly (string steam, string name, string description)[] ExtraAchievements = new[]
		{
			("ACH_ONE_HUNDRED", "One Hundred", "Reach 100% completion on this save file"),
			("ACH_QUESTING_ADVENTURER", "Questing Adventurer", "Complete every challenge"),
			("ACH_CACHE_EM_ALL", "Cache 'Em All", "Unlock every item in the collection"),
			("ACH_LORD_OF_THE_FLIES", "Lord of the Flies", "Beat the final boss with every character"),
			("ACH_FAIRY_SHEPHERD", "Fairy Shepherd", "Beat the final boss with any character"),
			("ACH_DONT_HUG_ME", "Don't Hug Me", "Earn the final crown with Michael"),
			("ACH_ONE_MILLION", "One Million", "Score 1,000,000 or more with a single word"),
			("ACH_ONE_BILLION", "One Billion", "Score 1,000,000,000 or more with a single word"),
			("ACH_INFINITY", "Infinity", "Score infinite points with a single word"),
			("ACH_TWENTY_FIVE_TILES", "Twenty-Five Tiles", "Submit a word using 25 or more tiles"),
			("ACH_SPEEDRUN_JANE", "Speedrun Jane", "Beat the Jane speedrun time - 3:42.75"),
			("ACH_SPEEDRUN_MAT", "Speedrun Mat", "Beat the Mat speedrun time - 3:55.25"),
			("ACH_SPEEDRUN_NIZ", "Speedrun Niz", "Beat the Niz speedrun time - 3:22.56")
		};

		/// <summary>
		/// Static, so the chosen order survives closing, reopening and even a repeated Build.
		/// </summary>
		private static SortMode _sortMode = SortMode.UnlockedFirst;
		// "Unlocked first" is the intended default - the button cycles through all three orders.
		private static readonly string[] SortNames = { "Unlocked first", "Locked first", "Name A-Z" };
		private static TextMeshProUGUI _sortLabel;

		/// <summary>
		/// Calling Build again destroys the old canvas and replaces every cached reference. Destroy
		/// is deferred, so the old object lingers until the end of the frame.
		/// </summary>
		public static void Build()
		{
			if (_root != null)
			{
				UnityEngine.Object.Destroy(_root);
				_root = null;
			}

			GameObject root = new GameObject("AchievementsTabCanvas");
			Canvas canvas = root.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			// The high sorting order draws this canvas above overlay canvases that have lower
			// orders.
			canvas.sortingOrder = 400;
			CanvasScaler scaler = root.AddComponent<CanvasScaler>();
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			scaler.referenceResolution = new Vector2(1920, 1080);
			// A 0.5 match blends width-based and height-based scaling, so layouts at other aspect
			// ratios shrink or grow evenly.
			scaler.matchWidthOrHeight = 0.5f;
			// GraphicRaycaster on THIS canvas, so the close X / sort button receive clicks and the list scrolls.
			root.AddComponent<GraphicRaycaster>();
			_root = root;

			// Dim backdrop.
			GameObject backdrop = NewImage(root.transform, "Backdrop", new Color(0.02f, 0.02f, 0.04f, 0.82f));
			// As a full-screen Image it is a raycast target by default, so it also catches clicks
			// aimed at UI behind the panel.
			Stretch(backdrop.transform as RectTransform);

			// Main panel - as much of the screen as the 1920x1080 reference layout allows.
			GameObject panel = NewImage(root.transform, "Panel", new Color(0.09f, 0.09f, 0.12f, 0.99f), RoundedSprite);
			RectTransform panelRT = panel.transform as RectTransform;
			panelRT.anchorMin = new Vector2(0.5f, 0.5f);
			panelRT.anchorMax = new Vector2(0.5f, 0.5f);
			panelRT.pivot = new Vector2(0.5f, 0.5f);
			// At the reference size this leaves 80px on each side horizontally and 70px
			// vertically.
			panelRT.sizeDelta = new Vector2(1760, 940);
			panelRT.anchoredPosition = Vector2.zero;

			// Title.
			TextMeshProUGUI title = NewText(panel.transform, "Title", "STEAM ACHIEVEMENTS", 46, Color.white, TextAlignmentOptions.Left);
			RectTransform titleRT = title.transform as RectTransform;
			titleRT.anchorMin = new Vector2(0, 1);
			titleRT.anchorMax = new Vector2(1, 1);
			titleRT.pivot = new Vector2(0.5f, 1);
			titleRT.offsetMin = new Vector2(48, -92);
			// The 470px right inset keeps the title clear of the sort button (330px wide, 96px
			// from the edge) and the close button.
			titleRT.offsetMax = new Vector2(-470, -24);

			_subtitle = NewText(panel.transform, "Subtitle", "", 26, new Color(0.75f, 0.78f, 0.85f), TextAlignmentOptions.Left);
			RectTransform subRT = _subtitle.transform as RectTransform;
			subRT.anchorMin = new Vector2(0, 1);
			subRT.anchorMax = new Vector2(1, 1);
			subRT.pivot = new Vector2(0.5f, 1);
			subRT.offsetMin = new Vector2(48, -132);
			subRT.offsetMax = new Vector2(-470, -96);

			// Sort button.
			GameObject sortBtn = NewImage(panel.transform, "SortButton", new Color(0.16f, 0.19f, 0.26f, 1f), RoundedSprite);
			RectTransform sortRT = sortBtn.transform as RectTransform;
			sortRT.anchorMin = new Vector2(1, 1);
			sortRT.anchorMax = new Vector2(1, 1);
			sortRT.pivot = new Vector2(1, 1);
			sortRT.sizeDelta = new Vector2(330, 56);
			// The close button covers x from -24 to -80, so a right edge at -96 leaves a 16px gap
			// between the two buttons.
			sortRT.anchoredPosition = new Vector2(-96, -24);
			Button sortButton = sortBtn.AddComponent<Button>();
			sortButton.onClick.AddListener(CycleSort);
			sortBtn.AddComponent<ButtonFeel>();
			_sortLabel = NewText(sortBtn.transform, "SortLabel", "", 22, Color.white, TextAlignmentOptions.Center);
			Stretch(_sortLabel.transform as RectTransform);
			// Sets the label text immediately so the button reflects the static sort mode even
			// after a rebuild.
			UpdateSortLabel();

			// Close button (top right corner of the panel).
			GameObject closeBtn = NewImage(panel.transform, "CloseButton", new Color(0.85f, 0.2f, 0.22f, 1f), RoundedSprite);
			RectTransform closeRT = closeBtn.transform as RectTransform;
			closeRT.anchorMin = new Vector2(1, 1);
			closeRT.anchorMax = new Vector2(1, 1);
			closeRT.pivot = new Vector2(1, 1);
			closeRT.sizeDelta = new Vector2(56, 56);
			closeRT.anchoredPosition = new Vector2(-24, -24);
			Button closeButton = closeBtn.AddComponent<Button>();
			closeButton.onClick.AddListener(Close);
			closeBtn.AddComponent<ButtonFeel>();
			TextMeshProUGUI x = NewText(closeBtn.transform, "X", "×", 36, Color.white, TextAlignmentOptions.Center);
			Stretch(x.transform as RectTransform);

			// Scroll view.
			GameObject scrollObj = new GameObject("ScrollView", typeof(RectTransform), typeof(ScrollRect), typeof(Image), typeof(Mask));
			scrollObj.transform.SetParent(panel.transform, false);
			RectTransform scrollRT = scrollObj.transform as RectTransform;
			scrollRT.anchorMin = new Vector2(0, 0);
			scrollRT.anchorMax = new Vector2(1, 1);
			scrollRT.offsetMin = new Vector2(56, 40);
			// The top inset of 152 starts the list just below the subtitle, whose bottom sits at
			// -132.
			scrollRT.offsetMax = new Vector2(-56, -152);
			Image viewportImage = scrollObj.GetComponent<Image>();
			viewportImage.color = new Color(0.05f, 0.05f, 0.07f, 1f);
			Mask mask = scrollObj.GetComponent<Mask>();
			// The Image serves only as the mask's clipping shape; with showMaskGraphic off it is
			// not drawn itself.
			mask.showMaskGraphic = false;

			ScrollRect scrollRect = scrollObj.GetComponent<ScrollRect>();
			scrollRect.horizontal = false;
			scrollRect.vertical = true;
			scrollRect.movementType = ScrollRect.MovementType.Clamped;
			scrollRect.scrollSensitivity = 42;

			GameObject content = new GameObject("Content", typeof(RectTransform));
			content.transform.SetParent(scrollObj.transform, false);
			_contentRT = content.transform as RectTransform;
			_contentRT.anchorMin = new Vector2(0, 1);
			_contentRT.anchorMax = new Vector2(1, 1);
			// Top anchors and a top pivot make the content grow downward from the top of the
			// viewport, which is where scrolling starts.
			_contentRT.pivot = new Vector2(0.5f, 1);
			_contentRT.anchoredPosition = Vector2.zero;

			VerticalLayoutGroup layout = content.AddComponent<VerticalLayoutGroup>();
			layout.spacing = 10;
			layout.padding = new RectOffset(14, 14, 14, 14);
			layout.childControlWidth = true;
			// The rows' heights are driven by their layout elements. Together with the fitter
			// below, the content's height becomes the sum of the rows plus the spacing and
			// padding, and that is the range the ScrollRect scrolls over.
			layout.childControlHeight = true;
			layout.childForceExpandWidth = true;
			layout.childForceExpandHeight = false;
			ContentSizeFitter fitter = content.AddComponent<ContentSizeFitter>();
			fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			scrollRect.viewport = scrollRT;
			scrollRect.content = _contentRT;

			// The panel starts hidden; Toggle is the only path here that makes it visible.
			_root.SetActive(false);
		}

		private static void CycleSort()
		{
			// Wraps around. For example, NameAZ (2) becomes (2+1)%3 = 0, which is UnlockedFirst.
			_sortMode = (SortMode)(((int)_sortMode + 1) % SortNames.Length);
			UpdateSortLabel();
			Refresh();
		}

		private static void UpdateSortLabel()
		{
			// Null until Build creates the label.
			if (_sortLabel != null) _sortLabel.text = "Sort: " + SortNames[(int)_sortMode];
		}

		public static void Toggle()
		{
			if (_root == null) return;
			// A second toggle while the panel is open closes it instead of refreshing.
			if (_root.activeSelf) { Close(); return; }
			_root.SetActive(true);
			// Refreshing on every open keeps the rows in step with the current save and Steam
			// state.
			Refresh();
		}

		public static void Close()
		{
			if (_root != null) _root.SetActive(false);
		}

		// Direct Steam check for the extra achievements (no game Achievement class / tracker for them)
		private static bool SteamHasAchievement(string steamName)
		{
			try
			{
				// The out value is used only when Steam is initialised and the call reports
				// success. Any other outcome, including an exception, counts as locked.
				if (SteamManager.Initialized && SteamUserStats.GetAchievement(steamName, out bool a)) return a;
			}
			catch { }
			return false;
		}

		private static void Refresh()
		{
			// Before Build there is nowhere to put rows.
			if (_contentRT == null) return;

			// Iterating backwards keeps the remaining indexes valid while the children are
			// handled.
			for (int i = _contentRT.childCount - 1; i >= 0; i--)
			{
				// Destroy waits for the end of the frame. Hiding the old row now keeps it out of
				// the layout passes below.
				_contentRT.GetChild(i).gameObject.SetActive(false);
				UnityEngine.Object.Destroy(_contentRT.GetChild(i).gameObject);
			}

			var rows = new List<Row>();
			var seenSteamNames = new HashSet<string>();

			// Unlock date per achievement type, from the save.
			var unlocks = new Dictionary<Type, DateTime>();
			// If the save read throws, the map stays empty and every class-based achievement shows
			// as locked. Repeated types keep the last date seen.
			try
			{
				foreach (UnlockedAchievement ua in SaveManager.GetAchievements())
					if (ua != null && ua.AchievementType != null)
						unlocks[ua.AchievementType] = ua.DateUnlocked;
			}
			catch { }

			// Every Achievement class in the game.
			try
			{
				// Each concrete subclass is created through its parameterless constructor. If any
				// step throws, the loop stops, the error is logged, and the rows added so far are
				// still shown.
				foreach (var type in Assembly.GetAssembly(typeof(Achievement)).GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Achievement))))
				{
					var ach = (Achievement)Activator.CreateInstance(type);
					bool unlocked = unlocks.TryGetValue(type, out DateTime date);
					// Recorded so the extras loop below skips Steam names that a class already
					// covers.
					if (!string.IsNullOrEmpty(ach.SteamAchievementName)) seenSteamNames.Add(ach.SteamAchievementName);
					rows.Add(new Row
					{
						Name = ach.Name ?? type.Name,
						Description = (!unlocked && ach.IsDescriptionHidden) ? "Hidden achievement — unlock it to reveal how." : SafeDescription(ach),
						UnlocksItem = SafeUnlocksItemName(ach),
						Unlocked = unlocked,
						UnlockedDate = unlocked ? date : (DateTime?)null,
						Progress = unlocked ? null : ProgressTrackers.GetProgress(ach.SteamAchievementName)
					});
				}
			}
			catch (Exception e) { MelonLogger.Error("Achievements Tab: enumeration failed: " + e); }

			// The Steam-only extras.
			foreach (var (steam, name, desc) in ExtraAchievements)
			{
				// Prevents duplicate rows when a game class and an extra share a Steam name.
				if (seenSteamNames.Contains(steam)) continue;
				ProgressInfo progress = ProgressTrackers.GetProgress(steam);
				// A tracker that has reached a fraction of 1.0 counts as unlocked even when Steam
				// reports otherwise or cannot be reached.
				bool unlocked = SteamHasAchievement(steam) || (progress != null && progress.Fraction >= 1.0);
				// Extras never carry an unlock date or an item, so among unlocked rows they sort
				// as DateTime.MinValue, after every dated row.
				rows.Add(new Row { Name = name, Description = desc, Unlocked = unlocked, Progress = unlocked ? null : progress });
			}

			IEnumerable<Row> ordered;
			switch (_sortMode)
			{
				case SortMode.LockedFirst:
					// Locked rows come first in case-insensitive name order, followed by unlocked
					// rows newest first. Unlocked rows without a date fall to the end.
					ordered = rows.Where(r => !r.Unlocked).OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
						.Concat(rows.Where(r => r.Unlocked).OrderByDescending(r => r.UnlockedDate ?? DateTime.MinValue));
					break;
				case SortMode.NameAZ:
					// The comparison is ordinal and ignores case, so names are compared character
					// by character and "apple" and "Apple" count as equal.
					ordered = rows.OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase);
					break;
				default: // UnlockedFirst
					ordered = rows.Where(r => r.Unlocked).OrderByDescending(r => r.UnlockedDate ?? DateTime.MinValue)
						.Concat(rows.Where(r => !r.Unlocked).OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase));
					break;
			}
			// Materialised once so the deferred LINQ chain is not re-run while rows are being
			// built.
			var list = ordered.ToList();

			if (_subtitle != null)
			{
				string pct = "";
				try { pct = "  ·  Save completion " + SaveManager.GetPercentageCompletion(null) + "%"; }
				catch { }
				// For example, "Unlocked 12 of 40  ·  Save completion 55%". The completion part is
				// omitted entirely when the call throws.
				_subtitle.text = "Unlocked " + rows.Count(r => r.Unlocked) + " of " + rows.Count + pct;
			}

			foreach (var row in list) BuildRow(row);

			// Run twice because the nested layout groups and the size fitter depend on each
			// other's results; the second pass settles sizes computed from the first.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_contentRT);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_contentRT);
		}

		/// <summary>
		/// Appends one row to _contentRT: a tinted background with a horizontal layout holding a
		/// flexible left column and a fixed-width status text.
		/// </summary>
		private static void BuildRow(Row row)
		{
			GameObject bg = NewImage(_contentRT, "Row", row.Unlocked ? new Color(0.13f, 0.13f, 0.17f, 1f) : new Color(0.07f, 0.07f, 0.1f, 1f), RoundedSprite);
			LayoutElement rowLE = bg.AddComponent<LayoutElement>();
			// A minimum height keeps short rows uniform; longer descriptions can still make a row
			// taller.
			rowLE.minHeight = 104;
			HorizontalLayoutGroup rowLayout = bg.AddComponent<HorizontalLayoutGroup>();
			rowLayout.padding = new RectOffset(44, 44, 14, 14);
			rowLayout.spacing = 16;
			rowLayout.childAlignment = TextAnchor.MiddleLeft;
			rowLayout.childControlWidth = true;
			rowLayout.childControlHeight = true;
			rowLayout.childForceExpandWidth = false;
			rowLayout.childForceExpandHeight = false;

			// Left column: name + description (flexible - this is where the width goes, so the row doesn't just become a full-width text dump).
			GameObject left = new GameObject("Left", typeof(RectTransform));
			left.transform.SetParent(bg.transform, false);
			LayoutElement leftLE = left.AddComponent<LayoutElement>();
			leftLE.flexibleWidth = 1;
			VerticalLayoutGroup leftLayout = left.AddComponent<VerticalLayoutGroup>();
			leftLayout.spacing = 3;
			leftLayout.childControlWidth = true;
			leftLayout.childControlHeight = true;
			leftLayout.childForceExpandWidth = true;
			leftLayout.childForceExpandHeight = false;

			TextMeshProUGUI nameText = NewText(left.transform, "Name", row.Name, 27, row.Unlocked ? new Color(1f, 0.82f, 0.35f) : new Color(0.72f, 0.74f, 0.8f), TextAlignmentOptions.Left);
			nameText.fontStyle = FontStyles.Bold;
			// The name stays on one line and is cut with an ellipsis rather than pushing the
			// status column aside.
			nameText.textWrappingMode = TextWrappingModes.NoWrap;
			nameText.overflowMode = TextOverflowModes.Ellipsis;

			TextMeshProUGUI descText = NewText(left.transform, "Description", row.Description, 21, row.Unlocked ? new Color(0.88f, 0.89f, 0.93f) : new Color(0.58f, 0.6f, 0.66f), TextAlignmentOptions.Left);
			descText.textWrappingMode = TextWrappingModes.Normal;

			// Null both when no item is unlocked and when its name could not be read, so the line
			// is simply left out.
			if (row.UnlocksItem != null)
			{
				NewText(left.transform, "Unlocks", "Unlocks: " + row.UnlocksItem, 19, new Color(0.45f, 0.85f, 0.8f), TextAlignmentOptions.Left);
			}

			// Locked rows with some progress: bar + progress text under the description.
			if (!row.Unlocked && row.Progress != null && row.Progress.Current > 0)
			{
				GameObject wrap = new GameObject("Progress", typeof(RectTransform));
				wrap.transform.SetParent(left.transform, false);
				LayoutElement wrapLE = wrap.AddComponent<LayoutElement>();
				wrapLE.preferredHeight = 26;
				HorizontalLayoutGroup wrapHL = wrap.AddComponent<HorizontalLayoutGroup>();
				wrapHL.spacing = 10;
				wrapHL.childAlignment = TextAnchor.MiddleLeft;
				wrapHL.childControlWidth = true;
				wrapHL.childControlHeight = true;
				wrapHL.childForceExpandWidth = false;
				wrapHL.childForceExpandHeight = false;

				GameObject barBg = NewImage(wrap.transform, "Bar", new Color(0.1f, 0.12f, 0.18f, 1f), RoundedSprite);
				LayoutElement barLE = barBg.AddComponent<LayoutElement>();
				barLE.flexibleWidth = 1;
				barLE.preferredHeight = 12;
				barLE.minHeight = 12;
				GameObject bar = NewImage(barBg.transform, "Fill", new Color(0.3f, 0.62f, 1f, 1f), RoundedSprite);
				Image barImg = bar.GetComponent<Image>();
				// Filled replaces the Sliced type set by NewImage. A fraction of 0.25 fills the
				// left quarter of the bar.
				barImg.type = Image.Type.Filled;
				barImg.fillMethod = Image.FillMethod.Horizontal;
				barImg.fillOrigin = (int)Image.OriginHorizontal.Left;
				barImg.fillAmount = (float)row.Progress.Fraction;
				Stretch(bar.transform as RectTransform);

				TextMeshProUGUI pct = NewText(wrap.transform, "Pct", row.Progress.Text, 18, new Color(0.65f, 0.8f, 1f), TextAlignmentOptions.Left);
				pct.textWrappingMode = TextWrappingModes.NoWrap;
			}

			// Unlock state column.
			string status = row.Unlocked ? (row.UnlockedDate.HasValue ? "UNLOCKED\n" + row.UnlockedDate.Value.ToString("MMM d, yyyy") : "UNLOCKED") : "LOCKED";
			TextMeshProUGUI statusText = NewText(bg.transform, "Status", status, 21, row.Unlocked ? new Color(0.55f, 0.95f, 0.55f) : new Color(0.45f, 0.47f, 0.52f), TextAlignmentOptions.Right);
			statusText.textWrappingMode = TextWrappingModes.Normal;
			LayoutElement statusLE = statusText.gameObject.AddComponent<LayoutElement>();
			// Equal minimum and preferred widths pin the status column at 200px, so the left
			// column's flexible width takes all the remaining space.
			statusLE.preferredWidth = 200;
			statusLE.minWidth = 200;
		}

		/// <summary>
		/// Never returns null. If GetDescription throws, it falls back to the Description field,
		/// and to an empty string when that is null too.
		/// </summary>
		private static string SafeDescription(Achievement ach)
		{
			try { return ach.GetDescription() ?? ""; }
			catch { return ach.Description ?? ""; }
		}

		/// <summary>
		/// Creates the item type only to read its name. A missing type, a failing constructor or a
		/// failed cast all yield null.
		/// </summary>
		private static string SafeUnlocksItemName(Achievement ach)
		{
			try
			{
				if (ach.TypeOfItemUnlocked == null) return null;
				Item item = (Item)Activator.CreateInstance(ach.TypeOfItemUnlocked);
				return item?.Name;
			}
			catch { return null; }
		}

		private static GameObject NewImage(Transform parent, string name, Color color, Sprite sprite = null)
		{
			GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
			go.transform.SetParent(parent, false);
			Image img = go.GetComponent<Image>();
			img.color = color;
			// Sliced mode is set only when a sprite is given, so it uses that sprite's 16px
			// border. Images without a sprite render as plain rectangles.
			if (sprite != null) { img.sprite = sprite; img.type = Image.Type.Sliced; }
			return go;
		}

		private static TextMeshProUGUI NewText(Transform parent, string name, string text, float size, Color color, TextAlignmentOptions align)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
			// When MenuFont is null, the component keeps TextMeshPro's default font.
			if (MenuFont != null) tmp.font = MenuFont;
			tmp.text = text;
			tmp.fontSize = size;
			tmp.color = color;
			tmp.alignment = align;
			// No wrapping is the default; callers that want wrapping override it after creation.
			tmp.textWrappingMode = TextWrappingModes.NoWrap;
			// Adds 14px inner padding on the left and right of every text, including centred
			// button labels.
			tmp.margin = new Vector4(14, 0, 14, 0);
			return tmp;
		}

		/// <summary>
		/// Makes rt fill its parent exactly, with zero insets on all sides.
		/// </summary>
		private static void Stretch(RectTransform rt)
		{
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.offsetMin = Vector2.zero;
			rt.offsetMax = Vector2.zero;
		}
	}
}
