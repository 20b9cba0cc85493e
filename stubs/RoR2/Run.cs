// Stand-in for the game (RoR2), not the real library: the run object with its clock and events,
// and the difficulty catalog.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum DifficultyIndex
    {
        Invalid = -1
    }

    public sealed class DifficultyDef
    {
        public string nameToken;
    }

    public static class DifficultyCatalog
    {
        private static readonly List<DifficultyDef> defs = new List<DifficultyDef>();

        /// <summary>Stand-in only: the game adds a difficulty.</summary>
        public static DifficultyIndex Register(DifficultyDef def)
        {
            defs.Add(def);
            return (DifficultyIndex)(defs.Count - 1);
        }

        public static DifficultyDef GetDifficultyDef(DifficultyIndex index)
        {
            return index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
        }
    }

    public sealed class GameEndingDef
    {
    }

    /// <summary>The run in progress: raises onRunStartGlobal when it starts, and times the run in scaled time.</summary>
    public sealed class Run : MonoBehaviour
    {
        private float stopwatch;

        public static Run instance { get; private set; }

        public static event Action<Run> onRunStartGlobal;

        public static event Action<Run, GameEndingDef> onServerGameOver;

        public DifficultyIndex selectedDifficulty { get; set; } = DifficultyIndex.Invalid;

        /// <summary>Stages left so far; the scene loader counts them.</summary>
        public int stageClearCount { get; internal set; }

        public float GetRunStopwatch()
        {
            return stopwatch;
        }

        /// <summary>Stand-in only: the server ends the game.</summary>
        public void EndGame(GameEndingDef ending)
        {
            onServerGameOver?.Invoke(this, ending);
        }

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            onRunStartGlobal?.Invoke(this);
        }

        private void Update()
        {
            stopwatch += Time.deltaTime;
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
        }
    }
}
