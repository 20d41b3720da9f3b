using UnityEngine;

namespace Engine.Coroutines
{
    /// <summary>
    /// This class allows normal classes to start Coroutines by providing
    /// an object they can call to start them. 
    /// 
    /// The most recently started runner becomes the instance returned
    /// by Instance().
    /// </summary>
    public class CoroutineRunner : MonoBehaviour
    {
        /// <summary>
        /// Static, so it outlives scene changes and may point at a destroyed runner until a new one
        /// starts.
        /// </summary>
        private static CoroutineRunner s_instance = null;

        void Start()
        {
            // Set in Start rather than Awake, so Instance returns null for callers that run before
            // the first frame.
            s_instance = this;
        }

        /// <summary>
        /// Returns the coroutine runner for the current scene.
        /// </summary>
        /// <returns></returns>
        public static CoroutineRunner Instance()
        {
            return s_instance;
        }
    }
}
