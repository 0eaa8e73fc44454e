// Stand-in for the Unity engine: SceneManager. Scenes are not written: loading one gives an empty scene (only DontDestroyOnLoad objects stay).
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        /// <summary>
        /// Scene here carries only a name; Unity's Scene also has members such as buildIndex,
        /// isLoaded and handle.
        /// </summary>
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private const string FirstScene = "main";
        private static string activeScene = FirstScene;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            Scene s = new Scene();
            s.name = activeScene;
            return s;
        }

        /// <summary>Loads on the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            EngineLoop.AddJob(() =>
            {
                Activate(sceneName, mode);
                return true;
            });
        }

        /// <summary>Progress goes 0.3, 0.6, 0.9 over three frames; the scene then loads (once allowSceneActivation is true).</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            SceneLoadOperation op = new SceneLoadOperation();
            EngineLoop.AddJob(() => op.Step(sceneName, mode));
            return op;
        }

        internal static void ResetScene()
        {
            activeScene = FirstScene;
        }

        private static void Activate(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                EngineLoop.DestroyRoots(false);
                activeScene = sceneName;
            }
            Debug.Log("Scene loaded: " + sceneName);
            Action<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
            {
                Scene s = new Scene();
                s.name = sceneName;
                handler(s, mode);
            }
        }

        private sealed class SceneLoadOperation : AsyncOperation
        {
            internal bool Step(string sceneName, LoadSceneMode mode)
            {
                if (progress < 0.9f)
                {
                    progress = Math.Min(0.9f, progress + 0.3f);
                    return false;
                }
                if (!allowSceneActivation)
                {
                    return false;
                }
                Activate(sceneName, mode);
                Complete();
                return true;
            }
        }
    }
}
