/*
 * Every method, including the constructor, has an empty body, so creating, initialising or
 * updating this manager changes no state.
 */
using UnityEngine;

namespace Engine.Audio
{
    [DebugLogOptions(13196206, typeof(AudioObject), ShowLog = DebugEntryManager.ShowLogMode.On,
                     ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = false)]
    public class SettingsManager
    {
        public SettingsManager()
        {
        }
        
        public void Initialise()
        {
        }

        public void Update()
        {
        }
    }
}
