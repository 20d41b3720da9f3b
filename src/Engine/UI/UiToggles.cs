/*
 * Plain data holders with public fields and no behaviour: a snapshot of scaled and unscaled time
 * with their time steps, and name-value pairs that hold an int or a string.
 */
namespace Engine.UI
{
    public class UiTimeDelta
    {
        public float m_time = 0.0f;
        public float m_unscaledTime = 0.0f;
        public float m_timeScale = 1.0f;
        /// <summary>
        /// The defaults assume 60 frames per second, a step of about 0.0167 seconds.
        /// </summary>
        public float m_deltaTime = 1.0f / 60.0f;
        public float m_unscaledDeltaTime = 1.0f / 60.0f;
    }

    public class UiToggleDataInt
    {
        public string m_name;
        public int m_value;

        public UiToggleDataInt(string name, int value)
        {
            m_name = name;
            m_value = value;
        }
    }

    public class UiToggleDataString
    {
        public string m_name;
        public string m_value;

        public UiToggleDataString(string name, string value)
        {
            m_name = name;
            m_value = value;
        }
    }
}
