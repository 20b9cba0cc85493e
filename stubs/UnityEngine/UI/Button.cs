// Stand-in for Unity UI (UnityEngine.UI), not the real library: a button whose listeners run when
// the host clicks it through canvas groups that let clicks pass.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint
        }

        public Transition transition { get; set; } = Transition.ColorTint;

        public Graphic targetGraphic { get; set; }
    }

    public sealed class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// Stand-in only: the host clicks the button. The listeners run only when it is active
        /// and every canvas group above it is interactable and blocks raycasts.
        /// </summary>
        public bool Click()
        {
            if (!gameObject.activeInHierarchy)
            {
                return false;
            }
            for (Transform at = transform; at != null; at = at.parent)
            {
                CanvasGroup group = at.GetComponent<CanvasGroup>();
                if (group && (!group.interactable || !group.blocksRaycasts))
                {
                    return false;
                }
            }
            onClick.Invoke();
            return true;
        }

        public sealed class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action listener)
            {
                listeners.Add(listener);
            }

            internal void Invoke()
            {
                foreach (Action listener in listeners.ToArray())
                {
                    listener();
                }
            }
        }
    }
}
