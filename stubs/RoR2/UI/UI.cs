// Stand-in for the game's UI (RoR2.UI), not the real library: its text class, the event-system and
// cursor components, and the console window's state.
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public sealed class HGTextMeshProUGUI : TextMeshProUGUI
    {
    }

    public sealed class MPEventSystemProvider : MonoBehaviour
    {
        public bool fallBackToMainEventSystem { get; set; }
    }

    public sealed class MPEventSystemLocator : MonoBehaviour
    {
    }

    public sealed class CursorOpener : MonoBehaviour
    {
    }

    public static class ConsoleWindow
    {
        private static bool shown;

        public static bool IsShown()
        {
            return shown;
        }

        /// <summary>Stand-in only: the player opens or closes the console.</summary>
        public static void SetShown(bool open)
        {
            shown = open;
        }
    }
}
