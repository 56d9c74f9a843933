// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, Transform and
// RectTransform, with the engine's null semantics for destroyed objects and Instantiate's copy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal bool pendingDestroy;
        [NonSerialized] private string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return o is null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : other is null && IsNull(this); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.pendingDestroy) return;
            obj.pendingDestroy = true;
            EngineHost.DestroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.MoveToScene(EngineHost.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in EngineHost.LiveObjects())
                foreach (var c in go.components)
                    if (c is T t && (!(c is Behaviour b) || b.enabled)) return t;
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Anything other than a GameObject throws here. Unity also accepts a Component, copies
            // its whole GameObject and returns the copy's matching component.
            var source = original as GameObject ?? throw new ArgumentException("only GameObjects are copied");
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            else copy.MoveToScene(EngineHost.TargetScene);
            EngineHost.Activate(copy);
            return copy as T;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, null, source.transform is RectTransform);
            copy.activeSelfField = source.activeSelfField;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>
        /// Unlike Unity, readonly fields pass this filter, so they are copied too.
        /// </summary>
        static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        /// <summary>
        /// Values are copied one level deep. Object references into the cloned tree are redirected
        /// and arrays are cloned shallowly, but lists and nested class instances stay shared with
        /// the original, whereas Unity gives the copy its own serialized copies of them.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                var v = f.GetValue(from);
                if (v is Object o) v = map.TryGetValue(o, out var m) ? m : o;
                else if (v is Array a)
                {
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++)
                        if (na.GetValue(i) is Object e && map.TryGetValue(e, out var me)) na.SetValue(me, i);
                    v = na;
                }
                f.SetValue(to, v);
            }
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfField = true;
        [NonSerialized] internal Scene sceneField;
        [NonSerialized] private Transform transformField;

        public GameObject(string name) : this(name, EngineHost.TargetScene, false) { }

        public GameObject(string name, params Type[] components) : this(name, EngineHost.TargetScene, components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Scene scene, bool rect)
        {
            this.name = name;
            transformField = rect ? new RectTransform() : new Transform();
            Attach(transformField);
            if (scene != null) MoveToScene(scene);
        }

        public Transform transform { get { return transformField; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy { get { return activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Scene scene { get { return transform.root.gameObject.sceneField; } }

        internal bool IsLive { get { return !destroyed && scene != null && scene.isLoaded && activeInHierarchy; } }

        internal void Attach(Component c)
        {
            c.gameObjectField = this;
            components.Add(c);
        }

        internal void MoveToScene(Scene s)
        {
            sceneField?.roots.Remove(this);
            sceneField = s;
            if (s != null && !s.roots.Contains(this)) s.roots.Add(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type) == null) AddComponent(r.m_Type);
            var c = (Component)Activator.CreateInstance(t);
            Attach(c);
            if (IsLive && c is MonoBehaviour mb) EngineHost.Activate(mb);
            return c;
        }

        public Component GetComponent(Type t) { return components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed); }
        public T GetComponent<T>() { return (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed); }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool wasLive = IsLive;
            activeSelfField = value;
            if (!wasLive && IsLive) EngineHost.Activate(this);
            else if (wasLive && !IsLive) EngineHost.Deactivate(this);
        }

        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (var go in EngineHost.LiveObjects())
            {
                var t = go.transform;
                int i = parts.Length - 1;
                while (i >= (rooted ? 1 : 0) && t != null && t.name == parts[i]) { t = t.parent; i--; }
                if (i < (rooted ? 1 : 0) && (!rooted || t == null)) return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;

        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField.transform; } }
        public override string name { get { return gameObjectField.name; } set { gameObjectField.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && gameObject.IsLive)
                {
                    if (value) EngineHost.Activate(mb);
                    else EngineHost.Disable(mb);
                }
            }
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get { return parentField; } set { SetParent(value); } }
        public Transform root { get { return parentField == null ? this : parentField.root; } }
        public int childCount { get { return children.Count; } }

        /// <summary>
        /// Only parent offsets are added here; unlike Unity, parent rotation and scale are ignored.
        /// A child at local (1,0,0) under a parent at (5,0,0) with scale 2 sits at (6,0,0), where
        /// Unity would give (7,0,0).
        /// </summary>
        public Vector3 position
        {
            get { return parentField == null ? localPosition : parentField.position + localPosition; }
            set { localPosition = parentField == null ? value : value - parentField.position; }
        }

        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            bool wasLive = gameObject.IsLive;
            if (parentField != null) parentField.children.Remove(this);
            else gameObject.MoveToScene(null);
            parentField = p;
            if (p != null) p.children.Add(this);
            else gameObject.MoveToScene(EngineHost.TargetScene);
            if (worldPositionStays) position = world;
            if (!wasLive && gameObject.IsLive) EngineHost.Activate(gameObject);
            else if (wasLive && !gameObject.IsLive) EngineHost.Deactivate(gameObject);
        }

        public void SetAsLastSibling()
        {
            if (parentField == null) return;
            parentField.children.Remove(this);
            parentField.children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;

        /// <summary>
        /// The rect comes from sizeDelta alone, with the pivot fixed at the centre: a size of
        /// (100,40) gives x -50 and y -20. In Unity, anchors and pivot also shape it, and stretched
        /// anchors add the parent's size.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }
}
