// Stand-in for the Unity engine (UnityEngine), not the real library: the frame loop that the host
// drives, time, key input and the debug log.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The engine's frame loop; a stand-in-only class that the host calls.</summary>
    public static class Engine
    {
        internal static int frame;
        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static List<Action> nextFrame = new List<Action>();

        /// <summary>
        /// Runs one frame: advances time, finishes work queued for it, sends Start and Update to
        /// active behaviours, steps coroutines, applies destroys and forgets pressed keys.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            frame++;
            Time.Advance(deltaTime);
            List<Action> queued = nextFrame;
            nextFrame = new List<Action>();
            foreach (Action action in queued)
            {
                action();
            }

            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour || !behaviour.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
                behaviour.Send("Update");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                {
                    if (coroutine.startFrame < frame && behaviour.coroutines.Contains(coroutine) && !coroutine.routine.MoveNext())
                    {
                        behaviour.coroutines.Remove(coroutine);
                    }
                }
            }

            while (pendingDestroys.Count > 0)
            {
                Object target = pendingDestroys[0];
                pendingDestroys.RemoveAt(0);
                DestroyNow(target);
            }
            Input.down.Clear();
        }

        internal static void NextFrame(Action action)
        {
            nextFrame.Add(action);
        }

        internal static void DestroyLater(Object target)
        {
            if (target && !pendingDestroys.Contains(target))
            {
                pendingDestroys.Add(target);
            }
        }

        /// <summary>Destroys at once: OnDisable where active, then OnDestroy, children too.</summary>
        internal static void DestroyNow(Object target)
        {
            if (!target)
            {
                return;
            }
            if (target is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Notify(go, "OnDisable");
                }
                go.transform.Detach();
                DestroyTree(go);
                return;
            }
            if (target is Component component)
            {
                if (component.gameObject.activeInHierarchy)
                {
                    component.Send("OnDisable");
                }
                component.Send("OnDestroy");
                component.gameObject.components.Remove(component);
            }
            target.destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component component in go.components.ToArray())
            {
                component.Send("OnDestroy");
                component.destroyed = true;
            }
            go.destroyed = true;
            GameObject.all.Remove(go);
        }

        /// <summary>Sends OnEnable or OnDisable down the tree when an object's activeInHierarchy changed.</summary>
        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (go.activeInHierarchy != was)
            {
                Notify(go, was ? "OnDisable" : "OnEnable");
            }
        }

        private static void Notify(GameObject go, string message)
        {
            foreach (Component component in go.components.ToArray())
            {
                component.Send(message);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Notify(child.gameObject, message);
                }
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>Scaled; it is 0 while timeScale is 0.</summary>
        public static float deltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            // Scaled time follows the host's step exactly here; Unity also caps deltaTime at
            // Time.maximumDeltaTime, which this stub does not do.
            deltaTime = seconds * timeScale;
        }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>True in the frame after the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        /// <summary>Stand-in only: the host presses a key for the next frame.</summary>
        public static void Press(KeyCode key)
        {
            down.Add(key);
        }
    }

    /// <summary>
    /// Members here are numbered in order from zero, unlike Unity's KeyCode, where Tab is 9, Return
    /// 13, Escape 27, Space 32 and A is 97, so casting a key to int gives a different number than
    /// in the game.
    /// </summary>
    public enum KeyCode
    {
        None,
        Tab, Return, Escape, Space,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Writes to standard output with a prefix, where Unity writes to its own log file and
            // console.
            Console.WriteLine("[Unity] " + message);
        }
    }
}
