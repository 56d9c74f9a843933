using UnityEngine;

namespace QuavoDor
{
    /// <summary>
    /// Base singleton class.
    /// </summary>
    /// <typeparam name="T">This type must extend MonoBehaviour.</typeparam>
    public class NamedSingleton<T> : MonoBehaviour
    {
        // Instance of T.
        protected static T TInstance;
    }
}
