using System;
using System.Collections.Generic;
using RoR2;
using StageDebrief.Core;
using StageDebrief.Data;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace StageDebrief.Tracking
{
    /// <summary>
    /// Builds a <see cref="RunRecord"/> from game events and a periodic refresh of the open stage.
    /// </summary>
    internal sealed class RunTracker
    {
        /// <summary>
        /// Seconds of unscaled time between refreshes of the open stage.
        /// </summary>
        private const float RefreshInterval = 2f;
        private const float FastRefreshInterval = 0.5f;

        /// <summary>How long after a stage opens before re-reading what is present; interactables spawn over the first seconds.</summary>
        private const float LootScanDelay = 5f;

        private float nextRefreshAt;
        private bool exitAnnounced;
        private bool enabled;

        // Handle of the scene the open stage was recorded in, so the same scene is not opened twice.
        private int openStageSceneHandle = -1;

        // Logged when it changes.
        private string lastTeleporterState = "";

        /// <summary>The run being recorded, or null outside a run.</summary>
        public RunRecord CurrentRun { get; private set; }

        /// <summary>The most recently finished run, kept for debrief_dump and the results screen.</summary>
        public RunRecord LastRun { get; private set; }

        /// <summary>What the display should show: the live run, else the last finished one.</summary>
        public RunRecord DisplayRun => CurrentRun ?? LastRun;

        /// <summary>Raised whenever <see cref="DisplayRun"/>'s contents change.</summary>
        public event Action Changed;

        /// <summary>Raised once when the open stage starts to exit.</summary>
        public event Action<StageRecord> ExitStarted;

        /// <summary>Raised when a new stage has been opened.</summary>
        public event Action<StageRecord> StageOpened;

        /// <summary>Raised when a run ends, with the finished run.</summary>
        public event Action<RunRecord> RunEnded;

        /// <summary>When set, the open stage is refreshed at the faster interval.</summary>
        public bool FastRefresh { get; set; }

        /// <summary>
        /// Guarded so that calling this twice cannot subscribe the handlers twice.
        /// </summary>
        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            Run.onRunStartGlobal += OnRunStart;
            Run.onServerGameOver += OnServerGameOver;
            SceneCatalog.onMostRecentSceneDefChanged += OnSceneDefChanged;
            SceneExitController.onBeginExit += OnBeginExit;
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            Run.onRunStartGlobal -= OnRunStart;
            Run.onServerGameOver -= OnServerGameOver;
            SceneCatalog.onMostRecentSceneDefChanged -= OnSceneDefChanged;
            SceneExitController.onBeginExit -= OnBeginExit;
        }

        /// <summary>
        /// Detects the stage exit, runs the delayed loot scan and refreshes the open stage.
        /// </summary>
        public void Tick(float unscaledTime)
        {
            if (CurrentRun == null)
            {
                return;
            }
            // The run object can vanish without a game-over event, for example when leaving to the
            // menu, so this ends the record here.
            if (!Run.instance)
            {
                EndRun("run object destroyed");
                return;
            }

            // Three checks catch the exit: the exit controller, a finished teleporter, or a
            // scheduled stage advance. AnnounceExit ignores every call after the first.
            if (!exitAnnounced)
            {
                string teleporterState = GameCompat.TeleporterState();
                if (teleporterState != lastTeleporterState)
                {
                    Log.Info($"Teleporter state: {(teleporterState == "" ? "none" : teleporterState)}");
                    lastTeleporterState = teleporterState;
                }

                if (SceneExitController.isRunning)
                {
                    AnnounceExit("exit controller running");
                }
                else if (teleporterState == "Finished")
                {
                    AnnounceExit("teleporter finished");
                }
                else if (GameCompat.StageAdvancing())
                {
                    AnnounceExit("stage advancing");
                }
            }

            // One delayed loot scan per stage, a few seconds in.
            StageRecord current = CurrentRun.CurrentStage;
            // Both times are unscaled, so pausing or slow motion does not delay the scan.
            if (current != null && !current.Closed && !current.LootTimedScanDone
                && unscaledTime >= current.OpenedAtUnscaled + LootScanDelay)
            {
                // Set before scanning so that a scan which throws is not retried on every tick.
                current.LootTimedScanDone = true;
                LootScanner.Scan(current, false);
            }

            if (unscaledTime >= nextRefreshAt)
            {
                // Scheduled from now rather than from the previous deadline, so a long frame does
                // not cause refreshes to pile up.
                nextRefreshAt = unscaledTime + (FastRefresh ? FastRefreshInterval : RefreshInterval);
                RefreshOpenStage();
            }
        }

        // ------------------------------------------------------------------
        // Run and stage boundaries
        // ------------------------------------------------------------------

        private void OnRunStart(Run run)
        {
            try
            {
                // A run that started without the previous one ending is finished first, so it
                // still becomes LastRun.
                if (CurrentRun != null)
                {
                    EndRun("new run started");
                }

                CurrentRun = new RunRecord
                {
                    StartedUtc = DateTime.UtcNow,
                    IsHost = NetworkServer.active,
                    DifficultyName = DescribeDifficulty(run)
                };

                // Reset so the first stage of this run is never mistaken for a scene that is
                // already open.
                openStageSceneHandle = -1;

                Log.Info($"Run started ({CurrentRun.DifficultyName}, {(CurrentRun.IsHost ? "host or solo" : "client")}).");

                // The run may start with a stage scene already active.
                SceneDef current = SceneCatalog.GetSceneDefForCurrentScene();
                if (GameCompat.IsPlayableScene(current))
                {
                    OpenStage(current);
                }

                Changed?.Invoke();
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("tracker-runstart", unexpected);
            }
        }

        private void OnSceneDefChanged(SceneDef sceneDef)
        {
            try
            {
                if (CurrentRun == null || !Run.instance)
                {
                    return;
                }
                // The previous stage is closed before the next is opened, so its end state is read
                // before the new scene's players are captured into it. A scene that the run start
                // already opened stays open, and OpenStage skips it.
                if (SceneManager.GetActiveScene().handle != openStageSceneHandle)
                {
                    CloseOpenStage();
                }
                if (GameCompat.IsPlayableScene(sceneDef))
                {
                    OpenStage(sceneDef);
                }
                Changed?.Invoke();
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("tracker-scene", unexpected);
            }
        }

        private void OnServerGameOver(Run run, GameEndingDef ending)
        {
            try
            {
                RefreshOpenStage();
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("tracker-gameover", unexpected);
            }
        }

        private void OnBeginExit(SceneExitController controller)
        {
            AnnounceExit("onBeginExit");
        }

        /// <summary>
        /// Records that the open stage is being left, at most once per stage: refreshes it,
        /// scans its loot and raises <see cref="ExitStarted"/>.
        /// </summary>
        /// <param name="source">Which detection fired, for the log.</param>
        private void AnnounceExit(string source)
        {
            try
            {
                StageRecord current = CurrentRun?.CurrentStage;
                // exitAnnounced is reset only by OpenStage, so each stage raises ExitStarted at
                // most once.
                if (exitAnnounced || current == null || current.Closed || !Run.instance)
                {
                    return;
                }

                exitAnnounced = true;
                // Refreshing before the scan makes the end state as current as possible when the
                // stage is left.
                RefreshOpenStage();
                LootScanner.Scan(current, true);

                Log.Info($"Leaving stage {current.Index + 1} ({source}).");
                ExitStarted?.Invoke(current);
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("tracker-exit", unexpected);
            }
        }

        private void OpenStage(SceneDef sceneDef)
        {
            int sceneHandle = SceneManager.GetActiveScene().handle;
            StageRecord current = CurrentRun.CurrentStage;
            // The scene event and run start can both report the same scene, and this keeps it from
            // getting a second record.
            if (current != null && !current.Closed && sceneHandle == openStageSceneHandle)
            {
                return;
            }

            bool intermission = GameCompat.IsIntermission(sceneDef);
            int stageNumber = current != null ? current.StageNumber : 0;

            var stage = new StageRecord
            {
                Index = CurrentRun.Stages.Count,
                StageNumber = intermission ? Math.Max(stageNumber, 0) : stageNumber + 1,
                Scene = sceneDef,
                SceneName = sceneDef.cachedName,
                NameToken = sceneDef.nameToken,
                DisplayName = Localize(sceneDef.nameToken, sceneDef.cachedName!),
                Subtitle = Localize(sceneDef.subtitleToken, ""),
                IsIntermission = intermission,
                StageClearCountAtStart = Run.instance ? Run.instance.stageClearCount : 0,
                StartTime = GameCompat.GetRunTime()
            };
            stage.EndTime = stage.StartTime;
            stage.OpenedAtUnscaled = UnityEngine.Time.unscaledTime;

            CurrentRun.Stages.Add(stage);
            openStageSceneHandle = sceneHandle;
            // Reset here for the new stage, not on close, so that a late exit signal after closing
            // is still ignored.
            exitAnnounced = false;
            lastTeleporterState = "";

            foreach (PlayerCharacterMasterController controller in PlayerCharacterMasterController.instances)
            {
                CaptureInto(stage, controller, isStart: true);
            }

            Log.Info($"Stage {stage.Index + 1} opened: {stage.DisplayName} ({stage.SceneName}){(intermission ? " [intermission]" : "")}.");
            StageOpened?.Invoke(stage);
        }

        private void CloseOpenStage()
        {
            StageRecord current = CurrentRun?.CurrentStage;
            if (current == null || current.Closed)
            {
                return;
            }

            RefreshOpenStage();
            current.Closed = true;
            Log.Info($"Stage {current.Index + 1} closed after {TrackedStats.Duration(current.Duration)}.");
        }

        // ------------------------------------------------------------------
        // Snapshots
        // ------------------------------------------------------------------

        /// <summary>
        /// Re-reads every live player into the open stage as its current end state, and
        /// marks anyone no longer present as having left so their last known state stays shown.
        /// </summary>
        private void RefreshOpenStage()
        {
            StageRecord current = CurrentRun?.CurrentStage;
            if (current == null || current.Closed)
            {
                return;
            }

            var seen = new HashSet<int>();
            foreach (PlayerCharacterMasterController controller in PlayerCharacterMasterController.instances)
            {
                int key = CaptureInto(current, controller, isStart: false);
                // Controllers with no master give key 0 and are neither recorded nor counted as
                // seen.
                if (key != 0)
                {
                    seen.Add(key);
                }
            }

            foreach (PlayerInfo info in CurrentRun.Players.Values)
            {
                if (!seen.Contains(info.Key))
                {
                    // Flags are only set here, never cleared; a returning player is marked present
                    // again by SnapshotBuilder.Refresh.
                    info.HasLeft = true;
                }
            }

            // The stage's end time follows the run timer while the stage is open.
            if (Run.instance)
            {
                current.EndTime = GameCompat.GetRunTime();
            }

            Changed?.Invoke();
        }

        /// <summary>Captures one controller into a stage and returns its key, or 0 if it yields no master.</summary>
        private int CaptureInto(StageRecord stage, PlayerCharacterMasterController controller, bool isStart)
        {
            int key = SnapshotBuilder.KeyOf(controller);
            if (key == 0)
            {
                return 0;
            }

            PlayerSnapshot snapshot = SnapshotBuilder.Capture(controller);
            if (snapshot == null)
            {
                return 0;
            }

            if (!CurrentRun.Players.TryGetValue(key, out PlayerInfo info))
            {
                info = SnapshotBuilder.DescribePlayer(controller, key, stage.Index);
                CurrentRun.Players[key] = info;
                Log.Debug($"Player seen: {info.DisplayName} ({info.SurvivorName}){(info.IsLocal ? " [local]" : "")}.");
            }
            else
            {
                SnapshotBuilder.Refresh(info, controller);
            }

            if (isStart)
            {
                stage.Start[key] = snapshot;
            }
            else
            {
                // A player first seen mid-stage starts from their current snapshot, except on the first stage.
                if (!stage.Start.ContainsKey(key))
                {
                    // On the first stage the start state is empty, so everything held counts as
                    // gained. Later, a late joiner's current state is the baseline, so they show
                    // no gains for what they arrived with.
                    stage.Start[key] = stage.Index == 0 ? PlayerSnapshot.Empty : snapshot;
                }
                stage.End[key] = snapshot;
            }
            return key;
        }

        // ------------------------------------------------------------------
        // Lifecycle
        // ------------------------------------------------------------------

        private void EndRun(string reason)
        {
            if (CurrentRun == null)
            {
                return;
            }

            try
            {
                // Closing may throw, but the run must still move to LastRun, so the failure is
                // logged and the end continues.
                CloseOpenStage();
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("tracker-endrun", unexpected);
            }

            CurrentRun.Ended = true;
            LastRun = CurrentRun;
            CurrentRun = null;
            openStageSceneHandle = -1;

            Log.Info($"Run ended ({reason}). {LastRun.Stages.Count} stage(s) recorded.");
            RunEnded?.Invoke(LastRun);
            Changed?.Invoke();
        }

        // ------------------------------------------------------------------
        // Helpers
        // ------------------------------------------------------------------

        private static string DescribeDifficulty(Run run)
        {
            try
            {
                DifficultyDef? def = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
                return def != null ? Localize(def.nameToken, "Unknown difficulty") : "Unknown difficulty";
            }
            catch (Exception unexpected)
            {
                Log.ErrorOnce("tracker-difficulty", unexpected);
                return "Unknown difficulty";
            }
        }

        private static string Localize(string token, string fallback)
        {
            if (string.IsNullOrEmpty(token))
            {
                return fallback;
            }
            string value = Language.GetString(token);
            // Language.GetString returns the token itself when there is no translation; that case,
            // and an empty result, use the fallback.
            return !string.IsNullOrEmpty(value) && value != token ? value : fallback;
        }
    }
}
