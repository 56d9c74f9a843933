using UnityEngine;

namespace InputSamples
{
    /// <summary>
    /// A singleton class.
    /// </summary>
    /// <typeparam name="T">The class this singleton is for.</typeparam>
    public abstract class Singleton<T> : MonoBehaviour
        where T : Singleton<T>
    {
        /// <summary>
        /// Provides direct access to the singleton.
        /// </summary>
        public static T Instance { get; protected set; }

        /// <summary>
        /// Checks if there is an instance of this singleton.
        /// </summary>
        public static bool InstanceExists => Instance != null;

        /// <summary>
        /// Gets the instance of this singleton, if it exists.
        /// </summary>
        /// <param name="result">The instance of this singleton.</param>
        /// <returns>True if the instance exists, otherwise false.</returns>
        public static bool TryGetInstance(out T result)
        {
            // Also false after the instance has been destroyed, because OnDestroy clears the
            // field.
            result = Instance;
            return result != null;
        }

        /// <summary>
        /// The first instance wins. A later duplicate destroys its whole GameObject, other
        /// components included, so subclasses overriding Awake must call this and stop if it
        /// destroyed the object.
        /// </summary>
        protected virtual void Awake()
        {
            if (Instance != null)
            {
                Debug.LogWarningFormat("Trying to create a second instance of {0}", typeof(T));
                Destroy(gameObject);
                return;
            }

            Instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            // Only the registered instance clears the field, so destroying a rejected duplicate
            // leaves the real one in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
