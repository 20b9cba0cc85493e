/*
 * Shows a per-stage statistics card for the local player (or the first recorded player) as a
 * screen overlay, driven by the tracker's events. ExitStarted, StageOpened, RunEnded and Changed
 * decide when the card shows, hides or refreshes, and ToggleManual opens it on demand. The canvas
 * is built lazily on the first Show. Populate then fills the header, map picture, stat tiles, item
 * icons, loot chips and run strip from the tracker's DisplayRun and the stage held in `shown`.
 * Items and loot are rebuilt only when a string signature of their contents changes. Show and Hide
 * share one fade coroutine, and the canvas is deactivated only after a close fade ends with the
 * mode still Hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RoR2;
using StageDebrief.Core;
using StageDebrief.Data;
using StageDebrief.Tracking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StageDebrief.UI
{
    /// <summary>The stats card.  Built lazily, so it exists only once a run has actually started.</summary>
    internal sealed class DebriefPanel : MonoBehaviour
    {
        /// <summary>
        /// Each pair maps a tracker stat key to a tile label. The array length sets how many tiles
        /// BuildCard creates, and Populate reads it by tile index. The same order is used for the
        /// tiles and for the log summary.
        /// </summary>
        private static readonly (string stat, string label)[] TileStats =
        {
            ("totalKills", "Kills"),
            ("totalDamageDealt", "Damage"),
            ("totalGoldCollected", "Gold"),
            ("totalDamageTaken", "Taken"),
            ("totalDeaths", "Deaths"),
        };

        /// <summary>
        /// RebuildLoot looks labels up with the indexer. A category missing here would throw, and
        /// Populate's catch would log it once and stop filling the card.
        /// </summary>
        private static readonly Dictionary<LootCategory, string> LootLabels = new Dictionary<LootCategory, string>
        {
            { LootCategory.Chests, "CHESTS" },
            { LootCategory.Shops, "SHOPS" },
            { LootCategory.Drones, "DRONES" },
            { LootCategory.Shrines, "SHRINES" },
            { LootCategory.Barrels, "BARRELS" },
        };

        /// <summary>
        /// Auto is the card shown at stage exit, closed by a timeout or by the next stage opening.
        /// Manual is opened by the peek key and is the only mode that takes clicks and arrow keys.
        /// </summary>
        private enum Mode { Hidden, Auto, Manual }

        private const int CanvasSortingOrder = 10;
        private const float Pad = 20f;
        private const float MapWidth = 264f;
        private const float MapHeight = 160f;
        /// <summary>
        /// With more gained items than this, the rest collapse into a single "+N" label.
        /// </summary>
        private const int MaxItemIcons = 15;
        /// <summary>
        /// The run strip shows at most this many stage thumbnails.
        /// </summary>
        private const int MaxThumbs = 10;

        private GameObject canvasObject;
        /// <summary>
        /// Sits on the whole canvas and blanks it while the console is open or the game is paused.
        /// This is separate from showGroup, which carries the open and close fade.
        /// </summary>
        private CanvasGroup visibilityGroup;
        private CanvasGroup showGroup;
        private RectTransform card;
        private Image cardBackground;

        private RawImage mapImage;
        private TextMeshProUGUI mapFallback;
        private TextMeshProUGUI header;
        private TextMeshProUGUI title;
        private TextMeshProUGUI subtitle;
        private StatTile[] tiles;
        private RectTransform itemsRow;
        private TextMeshProUGUI itemsEmpty;
        private RectTransform lootRow;
        private TextMeshProUGUI lootMissed;
        private RectTransform runStrip;
        private TextMeshProUGUI hint;

        private const float LootRowHeight = 28f;
        private const float LootChipWidth = 112f;
        /// <summary>
        /// Minimum seconds an auto-shown card stays up before a newly opened stage may close it.
        /// </summary>
        private const float MinAutoVisible = 5f;

        /// <summary>
        /// Activated while the card is interactive; stays null if BuildCursor failed.
        /// </summary>
        private GameObject cursorHolder;
        /// <summary>
        /// Cached so SetInteractive only touches the canvas groups and cursor when the state
        /// actually changes.
        /// </summary>
        private bool interactive;
        private float shownAt;

        private Mode mode;
        private StageRecord shown;
        /// <summary>
        /// Chooses between the "COMPLETE" and "IN PROGRESS" header.
        /// </summary>
        private bool shownAsComplete;
        /// <summary>
        /// Unscaled time at which an Auto card closes; Manual cards ignore it.
        /// </summary>
        private float autoHideAt;

        /// <summary>
        /// The single running tween; Animate stops it before starting another.
        /// </summary>
        private Coroutine fade;
        /// <summary>
        /// Resting vertical position of the card from settings; the slide offset is added on top of
        /// it.
        /// </summary>
        private float baseY;

        //
        //  Lifetime
        //

        private void OnEnable()
        {
            // With no tracker nothing is subscribed, so the panel never opens by itself.
            var tracker = StageDebriefPlugin.Tracker;
            if (tracker == null) return;
            tracker.ExitStarted += OnExitStarted;
            tracker.StageOpened += OnStageOpened;
            tracker.RunEnded += OnRunEnded;
            tracker.Changed += OnTrackerChanged;
        }

        private void OnDisable()
        {
            var tracker = StageDebriefPlugin.Tracker;
            if (tracker == null) return;
            tracker.ExitStarted -= OnExitStarted;
            tracker.StageOpened -= OnStageOpened;
            tracker.RunEnded -= OnRunEnded;
            tracker.Changed -= OnTrackerChanged;
            // Cleared here so the tracker is not left in fast mode after the panel goes away.
            tracker.FastRefresh = false;
        }

        private void OnDestroy()
        {
            // The canvas is created lazily, so it may not exist yet.
            if (canvasObject) Object.Destroy(canvasObject);
        }

        //
        //  Tracker events
        //

        private void OnExitStarted(StageRecord stage)
        {
            // With auto-show on, an exit always shows the card in Auto mode, replacing any Manual
            // card. Otherwise, a manual card already showing this exact stage only flips its
            // header to COMPLETE, without replaying the animations.
            if (StageDebriefPlugin.Settings.AutoShowOnExit.Value)
            {
                Show(stage, Mode.Auto, complete: true);
            }
            else if (mode == Mode.Manual && ReferenceEquals(shown, stage))
            {
                shownAsComplete = true;
                Populate(animate: false);
            }
        }

        private void OnStageOpened(StageRecord stage)
        {
            // Too soon after it opened and it reads as a glitch, so stay for a beat.
            if (mode == Mode.Auto && Time.unscaledTime - shownAt < MinAutoVisible)
            {
                // Example: a card shown at t=10 with the next stage opening at t=12 gets
                // autoHideAt 15, so Update closes it three seconds later.
                autoHideAt = shownAt + MinAutoVisible;
                hint.text = "Closing...";
                return;
            }
            Hide();
        }

        private void OnRunEnded(RunRecord run)
        {
            Hide();
        }

        private void OnTrackerChanged()
        {
            if (mode == Mode.Hidden || shown == null) return;
            Populate(animate: false);
        }

        /// <summary>
        /// The peek key is a toggle: any visible mode, Auto included, is hidden by it.
        /// </summary>
        public void ToggleManual()
        {
            if (mode != Mode.Hidden)
            {
                Hide();
                return;
            }

            // Requiring Run.instance keeps the tracker's leftover run from being shown once back
            // at the lobby.
            StageRecord current = Run.instance ? StageDebriefPlugin.Tracker?.CurrentRun?.CurrentStage : null;
            if (current == null)
            {
                Log.Debug("Peek key ignored: not in a run.");
                return;
            }

            // Make sure the loot panel has something to show if the player peeks early.
            LootScanner.Scan(current, final: false);
            // A closed stage reads as COMPLETE even when peeked at manually.
            Show(current, Mode.Manual, complete: current.Closed);
        }

        private void Update()
        {
            if (!canvasObject || mode == Mode.Hidden) return;

            // A time scale below 0.01 counts as paused. The card turns transparent and
            // non-interactive but keeps its mode, so it reappears once unblocked.
            bool blocked = GameCompat.IsConsoleOpen() || Time.timeScale < 0.01f;
            visibilityGroup.alpha = blocked ? 0f : 1f;
            SetInteractive(mode == Mode.Manual && !blocked);

            if (mode == Mode.Manual && !blocked && shown != null)
            {
                // SelectStage rejects out-of-range indices, so an arrow pressed at either end of
                // the run does nothing.
                if (Input.GetKeyDown(KeyCode.LeftArrow)) SelectStage(shown.Index - 1);
                else if (Input.GetKeyDown(KeyCode.RightArrow)) SelectStage(shown.Index + 1);
            }

            // Back at the lobby, or after the timeout.
            if (!Run.instance || (mode == Mode.Auto && Time.unscaledTime >= autoHideAt))
            {
                // Update already returns early once Hidden, so this runs at most once per close.
                Hide();
            }
        }

        //
        //  Show and hide
        //

        private void Show(StageRecord stage, Mode newMode, bool complete)
        {
            // If the build fails, the error is logged once and the Show is abandoned, leaving the
            // mode unchanged.
            try { EnsureBuilt(); }
            catch (Exception e) { Log.ErrorOnce("panel-build", e); return; }

            // The open slide plays only when coming from Hidden. Showing over a visible card, such
            // as Auto replacing Manual, just repopulates it.
            bool appearing = mode == Mode.Hidden;
            mode = newMode;
            shown = stage;
            shownAsComplete = complete;
            // These resets force a rebuild. A built item signature is never null, and a loot
            // signature always contains '|', so neither can match.
            itemsSignature = null;
            lootSignature = "";
            autoHideAt = Time.unscaledTime + StageDebriefPlugin.Settings.AutoHideAfter.Value;
            shownAt = Time.unscaledTime;

            // Asks the tracker for quicker updates while the card is visible; Hide and OnDisable
            // clear it again.
            StageDebriefPlugin.Tracker.FastRefresh = true;
            ApplyLayoutSettings();

            canvasObject.SetActive(true);
            hint.text = newMode == Mode.Auto
                ? "Closes when the next stage loads"
                : "Click a stage or press Left/Right   ·   " + StageDebriefPlugin.Settings.ShowKey.Value + " to close";

            Populate(animate: true);
            LogSummary(stage);

            if (appearing)
            {
                // With motion on, the card starts SlideDistance below baseY and rises into place
                // while fading in.
                float offset = Tween.MotionEnabled ? Theme.SlideDistance : 0f;
                Animate(Theme.OpenDuration, 0f, 1f, -offset, 0f, null);
            }
        }

        private void Hide()
        {
            // Repeated calls are harmless because of this check.
            if (mode == Mode.Hidden) return;
            mode = Mode.Hidden;
            SetInteractive(false);

            if (StageDebriefPlugin.Tracker != null) StageDebriefPlugin.Tracker.FastRefresh = false;
            if (!canvasObject) return;

            // The fade starts from the current alpha, so a close during the open fade does not
            // jump. The callback rechecks the mode in case Show ran after the fade began. Clearing
            // `shown` stops late map-preview callbacks from applying.
            Animate(Theme.CloseDuration, showGroup.alpha, 0f, 0f, 0f, () =>
            {
                if (mode == Mode.Hidden && canvasObject)
                {
                    canvasObject.SetActive(false);
                    shown = null;
                }
            });
        }

        private void Animate(float seconds, float fromAlpha, float toAlpha, float fromOffset, float toOffset, Action onDone)
        {
            // Stopping the previous tween keeps two coroutines from writing alpha and position at
            // once.
            if (fade != null) StopCoroutine(fade);
            fade = StartCoroutine(Tween.Run(seconds, t =>
            {
                showGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, t);
                // X is pinned to zero, keeping the card centred horizontally.
                card.anchoredPosition = new Vector2(0f, baseY + Mathf.Lerp(fromOffset, toOffset, t));
            }, onDone));
        }

        private void ApplyLayoutSettings()
        {
            PluginConfig settings = StageDebriefPlugin.Settings;
            // VerticalOffset is a fraction of the 1080-unit reference height. For example, 0.1
            // gives baseY 108, which raises the card 108 canvas units above centre.
            baseY = settings.VerticalOffset.Value * 1080f;
            card.localScale = Vector3.one * settings.UiScale.Value;
            Color background = Theme.Panel;
            // Only the background's alpha comes from settings; its colour stays Theme.Panel.
            background.a = settings.PanelOpacity.Value;
            cardBackground.color = background;
        }

        //
        //  Filling it in
        //

        private void Populate(bool animate)
        {
            try
            {
                RunRecord run = StageDebriefPlugin.Tracker.DisplayRun;
                StageRecord stage = shown;
                // Nothing is drawn without a run and a selected stage; the previous contents stay.
                if (run == null || stage == null) return;

                // Falls back to the first recorded player. If there is no player at all, the tiles
                // show as unavailable and the item row is left untouched.
                PlayerInfo me = run.LocalPlayer ?? run.Players.Values.FirstOrDefault();
                string phase = stage.IsIntermission ? "BONUS STAGE" : "STAGE " + stage.StageNumber;
                // Gives, for example, "STAGE 3 COMPLETE" or "BONUS STAGE  ·  IN PROGRESS".
                header.text = shownAsComplete ? phase + " COMPLETE" : phase + "  ·  IN PROGRESS";
                title.text = stage.DisplayName;

                var parts = new List<string>();
                if (!string.IsNullOrEmpty(stage.Subtitle))
                    parts.Add(stage.Subtitle);
                parts.Add(TrackedStats.Duration(stage.Duration) + " on stage");
                // EndTime is labelled as the run total, beside the time spent on this stage.
                parts.Add(TrackedStats.Duration(stage.EndTime) + " total");
                subtitle.text = string.Join("   ·   ", parts);

                SetPicture(mapImage, mapFallback, stage);

                // Stats need both a player and an end snapshot that reports them as available.
                bool hasStats = me != null && stage.EndOf(me.Key).StatsAvailable;
                for (int i = 0; i < tiles.Length; i++)
                {
                    (string stat, string label) = TileStats[i];
                    TrackedStat tracked = TrackedStats.All.FirstOrDefault(s => s.Key == stat);
                    tiles[i].SetLabel(label);
                    // A tile whose key is not in TrackedStats.All, or whose stat is unavailable,
                    // shows as unavailable rather than as zero.
                    if (!hasStats || tracked == null || !tracked.Available)
                        tiles[i].SetUnavailable();
                    else
                        tiles[i].SetValue(stage.StatDelta(me.Key, stat), tracked.Format, animate);
                }

                if (me != null) RebuildItems(stage, me.Key);
                RebuildLoot(stage);
                // The run strip is rebuilt only on animated populates (Show and SelectStage). Live
                // Changed refreshes leave the thumbnails as they were.
                if (animate) RebuildRunStrip(run, stage);
            }
            catch (Exception e) { Log.ErrorOnce("panel-populate", e); }
        }

        private string lootSignature = "";

        private void SelectStage(int index)
        {
            RunRecord run = StageDebriefPlugin.Tracker?.DisplayRun;
            // Index is used as a position in run.Stages. Reselecting the shown stage is ignored,
            // so clicking its thumbnail does not rebuild anything.
            if (run == null || shown == null || index < 0 || index >= run.Stages.Count || index == shown.Index)
                return;
            shown = run.Stages[index];
            // Any stage other than the run's current one counts as complete, as does a closed
            // stage.
            shownAsComplete = shown.Closed || !ReferenceEquals(shown, run.CurrentStage);
            itemsSignature = null;
            lootSignature = "";
            Populate(animate: true);
        }

        private void SetInteractive(bool on)
        {
            // Returns quietly before the canvas exists. A cursor failure below is logged once, and
            // the raycast and interaction flags stay changed.
            if (on == interactive || !canvasObject) return;
            interactive = on;
            visibilityGroup.blocksRaycasts = on;
            visibilityGroup.interactable = on;
            showGroup.blocksRaycasts = on;
            showGroup.interactable = on;
            try
            {
                if (cursorHolder) cursorHolder.SetActive(on);
            }
            catch (Exception e) { Log.ErrorOnce("panel-cursor", e); }
        }

        /// <summary>
        /// Writes one log line per shown card, for example "kills 12 | damage ... | items +3 | loot
        /// chests 2/4, missed 2".
        /// </summary>
        private static void LogSummary(StageRecord stage)
        {
            try
            {
                RunRecord run = StageDebriefPlugin.Tracker.DisplayRun;
                PlayerInfo me = run?.LocalPlayer ?? run?.Players.Values.FirstOrDefault();
                if (me == null)
                {
                    Log.Info($"Debrief shown for stage {stage.Index + 1}: no player recorded.");
                    return;
                }

                PlayerSnapshot end = stage.EndOf(me.Key);
                var parts = new List<string>();
                foreach ((string key, string label) in TileStats)
                {
                    TrackedStat stat = TrackedStats.All.FirstOrDefault(s => s.Key == key);
                    string value = stat != null && stat.Available && end.StatsAvailable
                        ? TrackedStats.Format(stat.Format, stage.StatDelta(me.Key, key))
                        : "n/a";
                    parts.Add(label.ToLowerInvariant() + " " + value);
                }
                // Sums every gained item count. It can exceed what the icon row shows, since that
                // row skips hidden items and items missing from ItemOrder.
                parts.Add($"items +{stage.ItemsGained(me.Key).Values.Sum()}");
                var loot = stage.LootSummary();
                parts.Add(loot.Count == 0
                    ? "loot none"
                    : "loot " + string.Join(", ", loot.Select(l => $"{l.Category.ToString().ToLowerInvariant()} {l.Used}/{l.Present}"))
                        + $", missed {stage.LootMissed()}");
                Log.Info($"Debrief shown for stage {stage.Index + 1} ({stage.DisplayName}), player {me.DisplayName}: {string.Join(" | ", parts)}");
            }
            catch (Exception e) { Log.ErrorOnce("panel-logsummary", e); }
        }

        /// <summary>Show the stage's own image, or the name if there isn't one.</summary>
        private void SetPicture(RawImage image, TextMeshProUGUI fallback, StageRecord stage)
        {
            // Whatever Get returns now is applied at once; the callback covers a preview that
            // arrives later.
            Texture texture = MapPreviews.Get(stage.Scene, loaded =>
            {
                // The preview may finish loading after the card has hidden or moved on; the checks
                // skip the update when the image is destroyed or another stage or nothing is shown.
                if (image && ReferenceEquals(shown, stage)) ApplyPicture(image, fallback, loaded);
            });

            ApplyPicture(image, fallback, texture);
            if (fallback && !texture) fallback.text = stage.DisplayName;
        }

        private static void ApplyPicture(RawImage image, TextMeshProUGUI fallback, Texture texture)
        {
            MapPreviews.FitCrop(image, texture);
            // A clear tint hides the empty RawImage so the fallback text shows instead.
            image.color = texture ? Color.white : Color.clear;
            if (fallback) fallback.gameObject.SetActive(!texture);
        }

        /// <summary>
        /// Show and SelectStage reset this to null. An empty item list builds an empty signature,
        /// which would otherwise match this initial value and skip the first rebuild.
        /// </summary>
        private string itemsSignature = "";

        private void RebuildItems(StageRecord stage, int playerKey)
        {
            Dictionary<ItemIndex, int> gained = stage.ItemsGained(playerKey);
            // Entries follow ItemOrder, so icons keep pickup order. Items gained but absent from
            // the order are left out.
            List<ItemIndex> order = stage.EndOf(playerKey).ItemOrder;

            var entries = new List<(ItemDef def, int count)>();
            foreach (ItemIndex index in order)
            {
                if (!gained.TryGetValue(index, out int count)) continue;
                ItemDef def = ItemCatalog.GetItemDef(index);
                // Skips indices with no ItemDef and hidden items.
                if (def && !def.hidden) entries.Add((def, count));
            }

            var signature = new StringBuilder();
            // For example, item 5 twice and item 9 once give "5:2;9:1;". Any change in items or
            // counts forces a full rebuild.
            foreach ((ItemDef def, int count) in entries)
                signature.Append((int)def.itemIndex).Append(':').Append(count).Append(';');
            if (signature.ToString() == itemsSignature) return;
            itemsSignature = signature.ToString();

            ClearChildren(itemsRow);
            // The "no items" text shares the row's rectangle and shows only when the list is
            // empty.
            itemsEmpty.gameObject.SetActive(entries.Count == 0);

            float x = 0f;
            int iconCount = Math.Min(entries.Count, MaxItemIcons);
            for (int i = 0; i < iconCount; i++)
            {
                CreateItemSlot(itemsRow, entries[i].def, entries[i].count, x);
                // Each slot steps 46 units to the right.
                x += 46f;
            }
            // For example, with 18 entries, 15 icons are drawn and "+3" sits at x = 15 × 46 + 4 =
            // 694.
            if (entries.Count > MaxItemIcons)
            {
                UIFactory.Text(UIFactory.Place(UIFactory.Rect("More", itemsRow), x + 4f, 0f, 60f, Theme.ItemSlot),
                    "+" + (entries.Count - MaxItemIcons), Theme.BodySize, Theme.TextSecondary, TextAlignmentOptions.MidlineLeft);
            }
        }

        private static void CreateItemSlot(RectTransform parent, ItemDef def, int count, float x)
        {
            Color tier = TierColor(def);
            RectTransform slot = UIFactory.Place(UIFactory.Rect("Item_" + def.name, parent), x, 0f, Theme.ItemSlot, Theme.ItemSlot);
            Color fill = tier;
            // The slot is filled with a faint tint of the tier colour and outlined with a stronger
            // one.
            fill.a = 0.14f;
            UIFactory.Panel(slot, fill, radius: 6);
            Color edge = tier;
            edge.a = 0.8f;
            UIFactory.Outline(slot, edge, radius: 6);

            RectTransform iconRect = UIFactory.Stretch(UIFactory.Rect("Icon", slot), 4f, 4f, 4f, 4f);
            Image icon = iconRect.gameObject.AddComponent<Image>();
            icon.preserveAspect = true;
            icon.raycastTarget = false;

            // The sprite may be missing now. The callback fills it in later if the icon object
            // still exists.
            Sprite sprite = MapPreviews.ItemIcon(def, loaded =>
            {
                if (icon)
                {
                    icon.sprite = loaded;
                    icon.color = Color.white;
                }
            });
            icon.sprite = sprite;
            icon.color = sprite ? Color.white : Color.clear;

            // Stack counts are drawn only for two or more of an item.
            if (count > 1)
            {
                var stack = UIFactory.Text(UIFactory.Stretch(UIFactory.Rect("Count", slot), 0f, 0f, 3f, 1f), count.ToString(),
                    Theme.CaptionSize, Theme.TextPrimary, TextAlignmentOptions.BottomRight, FontStyles.Bold);
                stack.outlineWidth = 0.25f;
                stack.outlineColor = new Color32(0, 0, 0, 220);
            }
        }

        private void RebuildLoot(StageRecord stage)
        {
            List<(LootCategory category, int used, int present)> summary = stage.LootSummary();
            int missed = stage.LootMissed();
            var signature = new StringBuilder();
            // The intermission flag, scanned flag and missed count are part of the signature. That
            // way "Counting..." still changes to "No chests or shrines found" once the scan ends,
            // even with an empty summary.
            signature.Append(stage.IsIntermission).Append(stage.LootScanned).Append(missed).Append('|');
            foreach ((LootCategory category, int used, int present) in summary)
                signature.Append((int)category).Append(':').Append(used).Append('/').Append(present).Append(';');
            if (signature.ToString() == lootSignature) return;
            lootSignature = signature.ToString();

            ClearChildren(lootRow);

            if (summary.Count == 0)
            {
                // An empty summary reads as still counting until the stage has been scanned.
                string message = stage.LootScanned ? "No chests or shrines found" : "Counting...";
                UIFactory.Text(UIFactory.Place(UIFactory.Rect("Empty", lootRow), 0f, 0f, 400f, LootRowHeight),
                    message, Theme.BodySize, Theme.TextMuted, TextAlignmentOptions.MidlineLeft);
                lootMissed.text = "";
                return;
            }

            string dim = Theme.ToHex(Theme.TextSecondary);
            float x = 0f;
            foreach ((LootCategory category, int used, int present) in summary)
            {
                // A category is green once used reaches present; for example, 3/4 is in the
                // warning colour.
                string colour = Theme.ToHex(used >= present ? Theme.Good : Theme.Warn);
                RectTransform chip = UIFactory.Place(UIFactory.Rect("Loot_" + category, lootRow), x, 0f, LootChipWidth, LootRowHeight);
                UIFactory.Panel(chip, Theme.PanelRaised, radius: 6);
                UIFactory.Outline(chip, Theme.Border, radius: 6);

                // TextMeshPro rich text draws the label smaller and dimmer, followed by the bold
                // count.
                TextMeshProUGUI label = UIFactory.Text(UIFactory.Stretch(UIFactory.Rect("Text", chip), 8f, 0f, 8f, 0f),
                    $"<color=#{dim}><size=80%>{LootLabels[category]}</size></color>  <color=#{colour}><b>{used}/{present}</b></color>",
                    Theme.BodySize, Theme.TextPrimary, TextAlignmentOptions.Center);
                label.enableWordWrapping = false;
                label.characterSpacing = 1f;

                // Chips step 112 + 8 = 120 units apart.
                x += LootChipWidth + 8f;
            }

            if (missed == 0)
            {
                lootMissed.text = "Nothing missed";
                lootMissed.color = Theme.Good;
            }
            else
            {
                // Uses "1 missed" for one, otherwise for example "4 missed".
                lootMissed.text = missed == 1 ? "1 missed" : missed + " missed";
                lootMissed.color = Theme.Warn;
            }
        }

        /// <summary>
        /// Falls back to TextSecondary when the tier has no definition or the lookup throws.
        /// </summary>
        private static Color TierColor(ItemDef def)
        {
            try
            {
                ItemTierDef tier = ItemTierCatalog.GetItemTierDef(def.tier);
                if (tier)
                {
                    Color colour = ColorCatalog.GetColor(tier.colorIndex);
                    // Alpha is forced to 1 here; CreateItemSlot then sets its own alphas.
                    colour.a = 1f;
                    return colour;
                }
            }
            catch (Exception e) { Log.ErrorOnce("panel-tiercolor", e); }
            return Theme.TextSecondary;
        }

        private void RebuildRunStrip(RunRecord run, StageRecord selected)
        {
            ClearChildren(runStrip);

            // Showing the tail of a long run, so it fits without shrinking anything.
            int last = run.Stages.Count - 1;
            // Example: with 14 stages, last = 13 and first = 4, so stages 5–14 show. Selecting
            // index 2 moves the window to 2–11.
            int first = Math.Max(0, last - (MaxThumbs - 1));
            if (selected.Index < first)
            {
                first = selected.Index;
                last = Math.Min(run.Stages.Count - 1, first + MaxThumbs - 1);
            }

            float x = 0f;
            // The bound on run.Stages.Count guards the loop.
            for (int i = first; i <= last && i < run.Stages.Count; i++)
            {
                StageRecord stage = run.Stages[i];
                bool isSelected = i == selected.Index;
                int index = i; // Closures: the loop variable is shared across iterations.

                RectTransform chip = UIFactory.Place(UIFactory.Rect("Stage_" + (i + 1), runStrip), x, 0f, Theme.ThumbWidth, Theme.ThumbHeight);
                Image background = chip.gameObject.AddComponent<Image>();
                background.color = Color.clear;
                background.raycastTarget = true;
                Button button = chip.gameObject.AddComponent<Button>();
                button.targetGraphic = background;
                button.transition = Selectable.Transition.None;
                // A click reselects the stage, and since that populate is animated the strip is
                // rebuilt around the new selection.
                button.onClick.AddListener(() => SelectStage(index));

                RectTransform mask = UIFactory.RoundedMask("Mask", chip, Theme.PanelRaised, radius: 6);
                UIFactory.Stretch(mask, 0f, 0f, 0f, 0f);
                RawImage picture = UIFactory.Picture(mask);

                RectTransform fallbackRect = UIFactory.Stretch(UIFactory.Rect("Fallback", mask), 4f, 2f, 4f, 2f);
                TextMeshProUGUI fallback = UIFactory.Text(fallbackRect, "", 9.5f, Theme.TextMuted, TextAlignmentOptions.Center);

                // Each thumbnail keeps its own stage, so the callback only checks that the picture
                // still exists.
                Texture texture = MapPreviews.Get(stage.Scene, loaded =>
                {
                    if (picture) ApplyPicture(picture, fallback, loaded);
                });
                ApplyPicture(picture, fallback, texture);
                if (!texture) fallback.text = stage.DisplayName;

                // Unselected thumbnails with a picture are darkened by a 35% black overlay.
                if (!isSelected && texture)
                    UIFactory.Line(UIFactory.Stretch(UIFactory.Rect("Dim", mask), 0f, 0f, 0f, 0f), new Color(0f, 0f, 0f, 0.35f));

                RectTransform badge = UIFactory.Place(UIFactory.Rect("Badge", chip), 3f, 23f, 18f, 14f);
                UIFactory.Panel(badge, new Color(0f, 0f, 0f, 0.7f), radius: 4);
                UIFactory.Text(UIFactory.Stretch(UIFactory.Rect("Number", badge), 0f, 0f, 0f, 0f),
                    stage.IsIntermission ? "+" : stage.StageNumber.ToString(), 10f,
                    isSelected ? Theme.Accent : Theme.TextPrimary, TextAlignmentOptions.Center, FontStyles.Bold);

                // The selected thumbnail gets a 2-pixel accent outline; the others get a 1-pixel
                // border.
                UIFactory.Outline(chip, isSelected ? Theme.Accent : Theme.Border, radius: 6, stroke: isSelected ? 2 : 1);
                x += Theme.ThumbWidth + 8f;
            }
        }

        //
        //  Building
        //

        /// <summary>Owns a mouse cursor while the card is interactive, and releases it when hidden.</summary>
        private void BuildCursor()
        {
            try
            {
                // Adds RoR2's event-system components to the canvas, plus a cursor holder that
                // starts inactive; SetInteractive switches it on and off.
                canvasObject.AddComponent<RoR2.UI.MPEventSystemProvider>().fallBackToMainEventSystem = true;

                cursorHolder = new GameObject("StageDebrief.Cursor");
                cursorHolder.SetActive(false);
                cursorHolder.transform.SetParent(canvasObject.transform, false);
                cursorHolder.AddComponent<RoR2.UI.MPEventSystemLocator>();
                cursorHolder.AddComponent<RoR2.UI.CursorOpener>();
            }
            catch (Exception e)
            {
                // With cursorHolder null, SetInteractive skips the cursor but still toggles the
                // canvas groups.
                cursorHolder = null;
                Log.ErrorOnce("panel-buildcursor", e);
            }
        }

        private static void ClearChildren(RectTransform parent)
        {
            // Runs backwards so indices stay valid while children are destroyed.
            for (int i = parent.childCount - 1; i >= 0; i--)
                Object.Destroy(parent.GetChild(i).gameObject);
        }

        private void EnsureBuilt()
        {
            // Built once; later Shows reuse the same canvas.
            if (canvasObject) return;

            canvasObject = new GameObject("StageDebrief.Canvas");
            canvasObject.transform.SetParent(transform, false);
            canvasObject.layer = LayerIndex.ui.intVal;

            var canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = CanvasSortingOrder;

            var scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // A 1920×1080 reference with an even width/height match sets the unit scale that
            // ApplyLayoutSettings' 1080 multiplier relies on.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;

            canvasObject.AddComponent<GraphicRaycaster>();
            visibilityGroup = canvasObject.AddComponent<CanvasGroup>();
            // Starts non-interactive; only SetInteractive turns input on.
            visibilityGroup.interactable = false;
            visibilityGroup.blocksRaycasts = false;

            RectTransform root = UIFactory.Stretch(UIFactory.Rect("Root", canvasObject.transform), 0f, 0f, 0f, 0f);
            BuildCard(root);
            BuildCursor();

            // The canvas stays inactive until Show activates it.
            canvasObject.SetActive(false);
        }

        private void BuildCard(RectTransform root)
        {
            Vector2 size = Theme.DebriefSize;

            card = UIFactory.Rect("Card", root);
            card.anchorMin = card.anchorMax = new Vector2(0.5f, 0.5f);
            card.pivot = new Vector2(0.5f, 0.5f);
            card.sizeDelta = size;

            showGroup = card.gameObject.AddComponent<CanvasGroup>();
            // Starting fully transparent gives the first open fade something to fade in from.
            showGroup.alpha = 0f;
            showGroup.interactable = false;
            showGroup.blocksRaycasts = false;

            // A shadow behind the surface.
            RectTransform shadow = UIFactory.Stretch(UIFactory.Rect("Shadow", card), -10f, -6f, -10f, -14f);
            UIFactory.Panel(shadow, Theme.Shadow, radius: 18);

            RectTransform surface = UIFactory.Stretch(UIFactory.Rect("Surface", card), 0f, 0f, 0f, 0f);
            cardBackground = UIFactory.Panel(surface, Theme.Panel, radius: 10);
            UIFactory.Outline(surface, Theme.Border, 10, 1);

            // The stage picture, top left.  Rounded, so it sits on the card rather than on a square.
            RectTransform mapRect = UIFactory.Place(UIFactory.Rect("Map", surface), Pad, Pad, MapWidth, MapHeight);
            RectTransform mapMask = UIFactory.RoundedMask("Mask", mapRect, Theme.PanelRaised, radius: 8);
            UIFactory.Stretch(mapMask, 0f, 0f, 0f, 0f);
            mapImage = UIFactory.Picture(mapMask);
            RectTransform fallbackRect = UIFactory.Stretch(UIFactory.Rect("Fallback", mapMask), 12f, 12f, 12f, 12f);
            mapFallback = UIFactory.Text(fallbackRect, "", Theme.HeadingSize, Theme.TextMuted, TextAlignmentOptions.Center);
            UIFactory.Outline(mapRect, Theme.Border, 8, 1);

            // Beside the map: what it is, how long, and the stat grid under that.
            const float right = Pad + MapWidth + Pad;
            // right is 20 + 264 + 20 = 304, so the text column is the card width minus 324.
            float textWidth = size.x - right - Pad;

            header = UIFactory.Text(UIFactory.Place(UIFactory.Rect("Header", surface), right, 22f, textWidth, 16f),
                "", 12f, Theme.Accent, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            header.characterSpacing = 6f;
            header.enableWordWrapping = false;

            title = UIFactory.Text(UIFactory.Place(UIFactory.Rect("Title", surface), right, 40f, textWidth, 38f),
                "", Theme.TitleSize, Theme.TextPrimary, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            title.enableWordWrapping = false;

            subtitle = UIFactory.Text(UIFactory.Place(UIFactory.Rect("Subtitle", surface), right, 80f, textWidth, Pad),
                "", Theme.BodySize, Theme.TextSecondary, TextAlignmentOptions.MidlineLeft);
            subtitle.enableWordWrapping = false;

            const float gridTop = 108f;
            const float gap = 8f;
            // Five tiles with four 8-unit gaps give tileWidth = (textWidth − 32) / 5.
            float tileWidth = (textWidth - gap * (TileStats.Length - 1)) / TileStats.Length;
            tiles = new StatTile[TileStats.Length];
            for (int i = 0; i < TileStats.Length; i++)
                tiles[i] = StatTile.Create(surface, right + i * (tileWidth + gap), gridTop, tileWidth, Theme.TileHeight);

            // itemsTop = 20 + 160 + 18 = 198, with the item row 20 units below its caption.
            const float itemsTop = Pad + MapHeight + 18f;
            Caption(surface, "ITEMS THIS STAGE", Pad, itemsTop);
            itemsRow = UIFactory.Place(UIFactory.Rect("Items", surface), Pad, itemsTop + Pad, size.x - 40f, Theme.ItemSlot);
            itemsEmpty = UIFactory.Text(UIFactory.Place(UIFactory.Rect("NoItems", surface), Pad, itemsTop + Pad, size.x - 40f, Theme.ItemSlot),
                "No new items this stage", Theme.BodySize, Theme.TextMuted, TextAlignmentOptions.MidlineLeft);

            const float lootTop = itemsTop + Pad + Theme.ItemSlot + Theme.Gap;
            Caption(surface, "LOOT", Pad, lootTop + 7f);
            lootRow = UIFactory.Place(UIFactory.Rect("Loot", surface), 84f, lootTop,
                size.x - 40f - 64f /* caption */ - 140f /* missed column */, LootRowHeight);
            lootMissed = UIFactory.Text(UIFactory.Place(UIFactory.Rect("Missed", surface), size.x - Pad - 140f, lootTop, 140f, LootRowHeight),
                "", Theme.HeadingSize, Theme.Warn, TextAlignmentOptions.MidlineRight, FontStyles.Bold);
            lootMissed.enableWordWrapping = false;

            const float runTop = lootTop + LootRowHeight + 18f;
            Caption(surface, "THIS RUN", Pad, runTop);
            // The hint is right-aligned on the same line as the "THIS RUN" caption.
            hint = UIFactory.Text(UIFactory.Place(UIFactory.Rect("Hint", surface), size.x - Pad - 360f, runTop - 1f, 360f, 16f),
                "", Theme.CaptionSize, Theme.TextMuted, TextAlignmentOptions.MidlineRight);
            hint.enableWordWrapping = false;
            runStrip = UIFactory.Place(UIFactory.Rect("Run", surface), Pad, runTop + Pad, size.x - 40f, Theme.ThumbHeight);
        }

        private static void Caption(RectTransform parent, string text, float x, float y)
        {
            // Captions use a fixed 400 × 14 box, with wide letter spacing and no wrapping.
            var label = UIFactory.Text(UIFactory.Place(UIFactory.Rect("Caption", parent), x, y, 400f, 14f),
                text, 11f, Theme.TextMuted, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            label.characterSpacing = 4f;
            label.enableWordWrapping = false;
        }
    }
}
