// Stand-in for UnityEngine: LayerMask bits and a fixed table of the layers the game names.
using System;

namespace UnityEngine {
    [Serializable]
    public struct LayerMask {
        [SerializeField] int m_Mask;

        // Unity's built-in layers, then the game's own from 8 on.
        static readonly string[] layers = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Box", "Conveyour", "Interacting", "Forklift", "MainLevel", "ExcludeFromCombining", "CollideOnlyPlayer", "RespawnCollider"
        };

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(layers, layerName);

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (string n in layerNames) {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
