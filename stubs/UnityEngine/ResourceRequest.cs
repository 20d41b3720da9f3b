// Stand-in for the engine's ResourceRequest: an asynchronous Resources.LoadAsync, which the loop
// finishes at the start of the next frame.
using System;

namespace UnityEngine
{
    public partial class ResourceRequest : AsyncOperation
    {
        internal string m_path;
        internal Type m_type;
        private Object m_asset;

        public Object asset
        {
            get { return m_asset; }
        }

        internal void Finish()
        {
            m_asset = Resources.Load(m_path, m_type);
            Complete();
        }
    }
}
