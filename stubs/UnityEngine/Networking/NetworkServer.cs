// Stand-in for Unity's networking (UnityEngine.Networking), not the real library: only whether
// this machine is the server.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>True while this machine hosts the game; the host sets it.</summary>
        public static bool active { get; set; }
    }
}
