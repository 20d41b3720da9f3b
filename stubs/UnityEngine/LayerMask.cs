// Stand-in for the engine's LayerMask: a bit set of the 32 layers, and the layer names of the
// project's settings. The engine's built-in layers have their numbers; the game's own layers have
// the numbers that GameDesign.GDConstants gives them. A name that no setting here holds gets the
// next unused user layer the first time it is asked for, so that its number and mask agree.

namespace UnityEngine
{
    public partial struct LayerMask
    {
        private static readonly string[] s_names = CreateNames();
        private static readonly int[] s_unusedLayers = { 11, 12, 14, 15, 16, 19, 20, 26, 28, 31 };
        private static int s_nextUnused;

        private int m_Mask;

        private static string[] CreateNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[9] = "GameplayObjects";
            names[27] = "AI_Collisions";
            names[29] = "UI_OSD";
            names[30] = "HiddenObjects";
            return names;
        }

        public int value
        {
            get { return m_Mask; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            int index = System.Array.IndexOf(s_names, layerName);
            if (index >= 0)
                return index;
            if (s_nextUnused >= s_unusedLayers.Length)
                return -1;
            index = s_unusedLayers[s_nextUnused++];
            s_names[index] = layerName;
            return index;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }
}
