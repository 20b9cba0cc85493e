// Stand-in for Unity's scene management (UnityEngine.SceneManagement), not the real library:
// loading a scene by name destroys every root object that is not kept.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public int handle { get; }
    }

    public static class SceneManager
    {
        private static Scene active = new Scene(1);

        public static Scene GetActiveScene()
        {
            return active;
        }

        /// <summary>Stand-in for a single-scene load: a new handle, and the old scene's objects gone.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go && go.transform.parent == null && !go.kept)
                {
                    Engine.DestroyNow(go);
                }
            }
            active = new Scene(active.handle + 1);
        }
    }
}
