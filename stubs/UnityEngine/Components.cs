// Stand-in for the Unity engine: the camera, 2D physics, rendering, audio and asset types the
// scripts use. Nothing is drawn or played; each keeps the state the scripts set and read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera; here whatever Camera
        /// FindObjectOfType finds is returned, with no tag check.
        /// </summary>
        public static Camera main { get { return FindObjectOfType<Camera>(); } }

        /// <summary>The host's screen point is the world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Collider2D : Behaviour
    {
        internal virtual bool OverlapPoint(Vector2 p) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        internal override bool OverlapPoint(Vector2 p)
        {
            Vector2 c = (Vector2)transform.position + offset;
            return Mathf.Abs(p.x - c.x) <= size.x / 2 && Mathf.Abs(p.y - c.y) <= size.y / 2;
        }
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point)
        {
            foreach (var go in EngineHost.LiveObjects())
                foreach (var c in go.GetComponents<Collider2D>())
                    if (c.enabled && c.OverlapPoint(point)) return c;
            return null;
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string property, Color value) { colors[property] = value; }
        public Color GetColor(string property) { return colors.TryGetValue(property, out var c) ? c : default; }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
        [System.NonSerialized] Material instance;

        public Material material { get { return instance ?? (instance = new Material()); } set { instance = value; } }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;

        public void Play() { }
    }

    public class AudioListener : Behaviour { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }
}
