using System;

namespace Engine.GVDB
{
    /// <summary>
    /// Base of the designer value wrappers (GVDBType_Int, GVDBType_Float...); each subclass holds
    /// its own serialized m_value.
    /// </summary>
    [Serializable]
    public abstract class GVDBType
    {
    }
}
