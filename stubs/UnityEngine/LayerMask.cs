// Stand-in for the Unity engine: LayerMask and the layer names. The project's own layer names (set in
// the Unity editor, absent here) get the next free user layer (8..31) the first time they are asked for.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        private int m_Mask;

        static readonly string[] Names = new string[32];
        static LayerMask()
        {
            Names[0] = "Default"; Names[1] = "TransparentFX"; Names[2] = "Ignore Raycast"; Names[4] = "Water"; Names[5] = "UI";
        }

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (Names)
            {
                int index = Array.IndexOf(Names, layerName);
                if (index >= 0) return index;
                for (int i = 8; i < 32; i++)
                    if (Names[i] == null) { Names[i] = layerName; return i; }
                return -1;
            }
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
