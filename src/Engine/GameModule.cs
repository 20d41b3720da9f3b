using UnityEngine;
using UnityEngine.SceneManagement;

namespace Engine
{
    /// <summary>
    /// Base for engine and game modules; every callback is an empty default, so subclasses override
    /// only what they use.
    /// </summary>
    public abstract class GameModule
    {
        protected GameModule() { }

        // Functions called by the game manager //
        public virtual void Initialise() { }

        /// <summary>
        /// This function is called (shortly after Initalise) during GameManager.Update to process scenes
        /// that have been preloaded in the unity editor. It will be called before any SceneXXX methods.
        /// </summary>
        public virtual void ProcessPreloadedScenes(Scene[] preloadedScenes) { }

        /// <summary>
        /// This function is called after all modules have finished processing preloaded scenes, call any code in here that depends on objects previously registered in loaded scenes
        /// </summary>
        public virtual void OnFinishedProcessingPreloadedScenes() { }

        public virtual void OnSceneWillStartLoading(string scene) { }
        public virtual void OnSceneLoaded(string scene) { }
        public virtual void OnSceneWillStartUnloading(string scene) { }
        public virtual void OnSceneUnloaded(string scene) { }

        public virtual void Update() { }
        public virtual void FixedUpdate() { }

        /// <summary>
        /// This will be called after all other modules are updated in the current frame
        /// </summary>
        public virtual void LateUpdate() { }
        public virtual void OnRenderObject() { }
        public virtual void OnApplicationFocus(bool focus) { }
        public virtual void OnApplicationPause(bool pause) { }
        public virtual void OnApplicationQuit() { }
        public virtual void OnGameManagerDestroy() { }
    }
}
