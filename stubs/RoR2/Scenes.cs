// Stand-in for the game (RoR2), not the real library: scene definitions, the scene loader and the
// objects each stage scene starts with (stage, teleporter, exit controller).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace RoR2
{
    public enum SceneType
    {
        Invalid,
        Menu,
        Stage,
        Cutscene,
        Intermission
    }

    public sealed class SceneDef : UnityEngine.Object
    {
        public string cachedName;
        public SceneType sceneType;
        public string nameToken;
        public string subtitleToken;
        public Texture previewTexture;
        public AssetReference previewTextureReference;
    }

    public static class SceneCatalog
    {
        private static readonly List<SceneDef> defs = new List<SceneDef>();
        private static SceneDef current;

        public static event Action<SceneDef> onMostRecentSceneDefChanged;

        public static SceneDef GetSceneDefForCurrentScene()
        {
            return current;
        }

        /// <summary>Stand-in only: the game adds a scene.</summary>
        public static void Register(SceneDef def)
        {
            defs.Add(def);
        }

        /// <summary>Stand-in only: the scene of that name, or null.</summary>
        public static SceneDef Find(string cachedName)
        {
            return defs.Find(def => def.cachedName == cachedName);
        }

        /// <summary>
        /// Stand-in only: loads the scene, sets it current, creates its Stage (and on stage scenes
        /// its teleporter), resets the exit controller, then raises onMostRecentSceneDefChanged.
        /// </summary>
        public static void LoadScene(SceneDef def)
        {
            Run run = Run.instance;
            if (run && current && current.sceneType == SceneType.Stage)
            {
                run.stageClearCount++;
            }
            SceneManager.LoadScene(def.cachedName);
            current = def;
            Stage stage = new GameObject("Stage").AddComponent<Stage>();
            stage.Network_entryTime = run ? run.GetRunStopwatch() : 0f;
            if (def.sceneType == SceneType.Stage)
            {
                new GameObject("Teleporter").AddComponent<TeleporterInteraction>();
            }
            SceneExitController.isRunning = false;
            onMostRecentSceneDefChanged?.Invoke(def);
        }
    }

    /// <summary>The scene's stage: when it was entered and when it is set to advance.</summary>
    public sealed class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }

        public float Network_entryTime { get; set; }

        /// <summary>Infinite while no advance is scheduled.</summary>
        public float Network_stageAdvanceTime { get; set; } = float.PositiveInfinity;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
        }
    }

    public sealed class TeleporterInteraction : MonoBehaviour
    {
        public enum ActivationState
        {
            Idle,
            IdleToCharging,
            Charging,
            Charged,
            Finished
        }

        public static TeleporterInteraction instance { get; private set; }

        public ActivationState activationState { get; set; }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
        }
    }

    /// <summary>Takes the players out of the stage once it begins.</summary>
    public sealed class SceneExitController : MonoBehaviour
    {
        public static bool isRunning { get; internal set; }

        public static event Action<SceneExitController> onBeginExit;

        /// <summary>Stand-in only: the exit starts.</summary>
        public void Begin()
        {
            isRunning = true;
            onBeginExit?.Invoke(this);
        }
    }
}
