// Stand-in for the game (RoR2), not the real library: the things on a stage that can be bought,
// used or opened.
using UnityEngine;

namespace RoR2
{
    public sealed class PurchaseInteraction : MonoBehaviour
    {
        public string displayNameToken;

        /// <summary>False once it has been bought or used.</summary>
        public bool available = true;

        public bool isDrone;
        public bool isShrine;
        public bool isGoldShrine;
    }

    public sealed class BarrelInteraction : MonoBehaviour
    {
        public bool Networkopened;
    }
}
