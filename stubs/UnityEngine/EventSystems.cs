// Stand-in for the Unity engine: the EventSystem component; current is the last one enabled.
// There is no UI raycaster, so the pointer is never over a UI object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        internal static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        public static EventSystem current { get { return enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null; } }

        void OnEnable() { enabledSystems.Add(this); }

        void OnDisable() { enabledSystems.Remove(this); }

        public bool IsPointerOverGameObject() { return false; }
    }
}
