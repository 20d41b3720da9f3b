using UnityEngine;
using UnityEngine.SceneManagement;

namespace Engine
{
    /// <summary>
    /// Hooks with empty defaults, so subclasses override only what they need. The protected
    /// constructor keeps construction to subclasses.
    /// </summary>
    public abstract class GameData
    {
        protected GameData()
        {
            // protected constructor
        }

        public virtual void Initialise()
        {
        }

        public virtual void ProcessPreloadedScenes(Scene[] preloadedScenes)
        {
            // Additive scenes loaded with GameManager that are not part of the the active build and or are
            // asynchronous requirements are to be preloaded here.
        }

        public virtual void OnFinishedProcessingPreloadedScenes()
        {
        }

        public virtual void OnGameManagerDestroy()
        {
        }
    }
}
