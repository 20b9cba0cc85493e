// Stand-in for the Unity engine (UnityEngine), not the real library: the canvas and canvas group
// components that UI is drawn and clicked through.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public sealed class Canvas : MonoBehaviour
    {
        public RenderMode renderMode { get; set; }

        public int sortingOrder { get; set; }
    }

    /// <summary>Fades and blocks everything under it: alpha multiplies down the tree.</summary>
    public sealed class CanvasGroup : MonoBehaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}
