// Stand-in for the Unity engine: UnityEngine.LayerMask, with a layer-name table the host fills (the project's layer settings).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] Names = new string[32];

        static LayerMask()
        {
            Names[0] = "Default";
            Names[1] = "TransparentFX";
            Names[2] = "Ignore Raycast";
            Names[4] = "Water";
            Names[5] = "UI";
        }

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        /// <summary>Host helper: names a layer (0..31), as the project's tag and layer settings would; null clears it.</summary>
        public static void SetLayerName(int layer, string layerName)
        {
            Names[layer] = layerName;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var layerName in layerNames ?? new string[0])
            {
                var layer = NameToLayer(layerName);
                if (layer != -1) mask |= 1 << layer;
            }

            return mask;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }
}
