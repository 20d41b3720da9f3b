namespace Engine.UI
{
    /// <summary>
    /// One row of the popup system's error table: the localisation tags of the title and body
    /// shown for an error id. A null tag leaves that text out.
    /// </summary>
    public class ErrorData
    {
        public EErrorId m_id;
        public string m_title;
        public string m_body;

        public ErrorData(EErrorId id, string title, string body)
        {
            m_id = id;
            m_title = title;
            m_body = body;
        }
    }
}
