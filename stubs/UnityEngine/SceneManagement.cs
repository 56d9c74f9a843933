// Stand-in for the Unity engine: scenes and their asynchronous loading and unloading. What a scene
// holds comes from the host's builders (EngineHost.SceneBuilders).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        internal readonly List<GameObject> roots = new List<GameObject>();
        public string name { get; }
        public bool isLoaded { get; internal set; }

        internal Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        class LoadOperation : AsyncOperation
        {
            public string name;

            internal override void Tick()
            {
                if (progress < 0.9f) { progress = Mathf.Min(0.9f, progress + 0.3f); return; }
                if (!allowSceneActivation) return;
                EngineHost.ActivateScene(EngineHost.BuildScene(name));
                Complete();
            }
        }

        class UnloadOperation : AsyncOperation
        {
            public Scene scene;

            internal override void Tick()
            {
                foreach (var root in scene.roots.ToList()) EngineHost.DestroyNow(root);
                scene.isLoaded = false;
                EngineHost.Scenes.Remove(scene);
                if (EngineHost.ActiveScene == scene) EngineHost.ActiveScene = EngineHost.Scenes.FirstOrDefault();
                Complete();
            }
        }

        /// <summary>
        /// The mode is ignored, so Single loads like Additive; Unity would unload the other scenes
        /// first.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new LoadOperation { name = sceneName };
            EngineHost.Operations.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene == null || !scene.isLoaded) return null;
            var op = new UnloadOperation { scene = scene };
            EngineHost.Operations.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        /// <summary>
        /// This gives null when no loaded scene matches, whereas Unity's Scene is a struct and an
        /// invalid one comes back instead.
        /// </summary>
        public static Scene GetSceneByName(string name) { return EngineHost.Scenes.LastOrDefault(s => s.name == name && s.isLoaded); }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene == null || !scene.isLoaded) return false;
            EngineHost.ActiveScene = scene;
            return true;
        }
    }
}
