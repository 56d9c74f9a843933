// Stand-in for the Unity engine: the player loop that the engine runs and the hooks a host
// program uses to drive it (scene builders, prefabs, frame step, input, reset).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        internal static readonly List<AsyncOperation> Operations = new List<AsyncOperation>();
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();
        internal static readonly List<Scene> Scenes = new List<Scene>();
        internal static Scene DontDestroyScene = new Scene("DontDestroyOnLoad") { isLoaded = true };
        internal static Scene ActiveScene;
        internal static Scene BuildingScene;
        internal static Scene TargetScene { get { return BuildingScene ?? ActiveScene; } }
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>What each scene holds: the code that builds its objects, by scene name.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        /// <summary>Called once a frame before the scripts' Start and Update.</summary>
        public static readonly List<Action> FrameHooks = new List<Action>();
        public static bool QuitRequested;

        public static void Reset(string playerPrefsFile)
        {
            foreach (var s in Scenes.Concat(new[] { DontDestroyScene }).ToList())
                foreach (var root in s.roots.ToList()) DestroyNow(root);
            DestroyQueue.Clear(); Coroutines.Clear(); Invokes.Clear(); Operations.Clear(); PendingStart.Clear();
            Scenes.Clear(); FrameHooks.Clear();
            DontDestroyScene = new Scene("DontDestroyOnLoad") { isLoaded = true };
            ActiveScene = BuildingScene = null;
            QuitRequested = false;
            Time.time = 0;
            Application.targetFrameRate = -1;
            Input.Clear();
            Input.mousePosition = Vector3.zero;
            EventSystems.EventSystem.enabledSystems.Clear();
            PlayerPrefs.Load(playerPrefsFile);
        }

        /// <summary>Builds and loads the first scene, as the engine does at launch.</summary>
        public static void LoadFirstScene(string name)
        {
            ActiveScene = BuildScene(name);
            ActivateScene(ActiveScene);
        }

        internal static Scene BuildScene(string name)
        {
            var scene = new Scene(name);
            BuildingScene = scene;
            try { SceneBuilders[name](); }
            finally { BuildingScene = null; }
            scene.isLoaded = true;
            Scenes.Add(scene);
            return scene;
        }

        internal static void ActivateScene(Scene scene)
        {
            foreach (var root in scene.roots.ToList()) Activate(root);
        }

        /// <summary>Turns an object into a template: it leaves its scene, gets no lifecycle calls and is not found.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.MoveToScene(null);
            return go;
        }

        /// <summary>Sets the input that the next frame sees.</summary>
        public static void SetInput(Vector3 mousePosition, bool buttonDown, bool buttonUp, KeyCode key = KeyCode.None)
        {
            Input.mousePosition = mousePosition;
            Input.mouseDown = buttonDown;
            Input.mouseUp = buttonUp;
            Input.keyDown = key;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step()
        {
            // Unity measures the real time between frames; here every frame lasts exactly
            // 1/targetFrameRate seconds, or 1/30 when no rate is set, so a 60 fps target gives
            // steps of about 0.0167 s.
            Time.deltaTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
            Time.time += Time.deltaTime;
            foreach (var op in Operations.ToList()) Guard(op.Tick);
            foreach (var hook in FrameHooks.ToList()) Guard(hook);
            foreach (var mb in PendingStart.ToList())
            {
                if (mb.destroyed) { PendingStart.Remove(mb); continue; }
                if (!mb.gameObject.IsLive || !mb.enabled) continue;
                PendingStart.Remove(mb);
                mb.started = true;
                if (Call(mb, "Start") is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
            // Only Update runs each frame; Unity also calls FixedUpdate and LateUpdate, which this
            // loop never looks up.
            foreach (var go in LiveObjects())
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour mb && mb.started && mb.enabledState && !mb.destroyed && go.IsLive) Call(mb, "Update");
            foreach (var co in Coroutines.ToList())
                if (!co.done && co.Ready()) co.Run();
            Coroutines.RemoveAll(c => c.done);
            foreach (var inv in Invokes.Where(i => i.at <= Time.time).ToList())
            {
                Invokes.Remove(inv);
                if (!inv.owner.destroyed) Call(inv.owner, inv.method);
            }
            while (DestroyQueue.Count > 0)
            {
                var batch = DestroyQueue.ToList();
                DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            Input.Clear();
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>The active objects of the loaded scenes, DontDestroyOnLoad ones last.</summary>
        public static IEnumerable<GameObject> LiveObjects()
        {
            var list = new List<GameObject>();
            foreach (var s in Scenes.Where(s => s.isLoaded).Concat(new[] { DontDestroyScene }))
                foreach (var root in s.roots.ToList()) Collect(root, list);
            return list;
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            if (!go.activeSelf || go.destroyed) return;
            list.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, list);
        }

        internal static object Call(MonoBehaviour target, string name, bool required = false)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            if (m == null)
            {
                if (required) throw new MissingMethodException(type.Name, name);
                return null;
            }
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.IsLive) return;
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour mb) Activate(mb);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledState && mb.gameObject.IsLive)
            {
                mb.enabledState = true;
                Call(mb, "OnEnable");
            }
            if (!mb.started && !mb.startQueued)
            {
                mb.startQueued = true;
                PendingStart.Add(mb);
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.enabledState) return;
            mb.enabledState = false;
            Call(mb, "OnDisable");
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    mb.StopAllCoroutines();
                }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                Deactivate(go);
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
                go.MoveToScene(null);
                go.destroyed = true;
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    mb.StopAllCoroutines();
                    mb.CancelInvoke();
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }
    }
}
