namespace Engine.UI
{
    /// <summary>
    /// One page left behind in the menu history; Back looks pages up again by m_id. The name is
    /// kept for reading the history only.
    /// </summary>
    public class MenuPageHistory
    {
        public int m_id;
        public string m_name;

        public MenuPageHistory(int id, string name = null)
        {
            m_id = id;
            m_name = name;
        }
    }
}
