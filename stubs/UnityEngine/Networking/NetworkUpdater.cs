// Part of the UnityEngine.Networking stand-in: the engine updates its networking once a frame;
// this hidden object does it in the stand-in's player loop (every NetworkClient.Update, then the
// local-network discovery broadcasts).
namespace UnityEngine.Networking
{
    internal sealed class NetworkUpdater : MonoBehaviour
    {
        private const string c_Name = "NetworkUpdater";
        private static NetworkUpdater s_Instance;

        /// <summary>Makes the updater, unless a live one is in the loaded scenes.</summary>
        internal static void Ensure()
        {
            if (s_Instance != null && GameObject.Find(c_Name) == s_Instance.gameObject)
                return;
            GameObject updater = new GameObject(c_Name);
            updater.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(updater);
            s_Instance = updater.AddComponent<NetworkUpdater>();
        }

        private void Update()
        {
            NetworkClient.UpdateClients();
            NetworkDiscovery.UpdateAll();
        }
    }
}
